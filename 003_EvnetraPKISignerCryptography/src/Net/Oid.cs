/*
 * OID strings; Request uses QcStatement and San as the IDs of the extensions it adds.
 */
namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class Oid
    {
        public const string ClientAuthentication = "1.3.6.1.5.5.7.3.2";
        public const string QcStatement = "1.3.6.1.5.5.7.1.3";
        public const string San = "2.5.29.17";
    }
}
