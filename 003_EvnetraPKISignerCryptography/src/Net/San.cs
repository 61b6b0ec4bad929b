/*
 * Byte counts for parts of the hex SAN built in Request. PrincipalOidByteLength matches the
 * three-byte attribute OIDs used there.
 */
namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class San
    {
        public const int PrincipalOidByteLength = 3;
        public const int ItemInternalSecuenceByteLengthValueLength = 6;
        public const int ItemSecuenceByteLengthValueLength = 2;
    }
}
