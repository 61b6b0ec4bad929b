/*
 * HRESULT values that InstallCertificate compares with COMException.ErrorCode. The unchecked casts
 * store the 0x8… values as the negative ints that ErrorCode holds.
 */
namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class CertificateAuthorityError
    {
        public const int NO_TRUSTED_CA = unchecked((int)0x80096004);
        public const int NO_TRUSTED_CA_64 = unchecked((int)0x800b010a);
        public const int NO_PENDING_REQUEST_XP = unchecked((int)0x8009310b); 
        public const int NO_PENDING_REQUEST_SEVEN_32_64 = unchecked((int)0x80092004);
        public const int CERTIFICATE_REVOKED_SEVEN = unchecked((int)0x80092010);

    }
}
