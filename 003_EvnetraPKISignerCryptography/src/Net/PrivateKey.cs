using CERTENROLLLib;

namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class PrivateKey
    {
        /// <summary>
        /// This is a function helps to configure the GenKey flags in the private key being generated.
        /// </summary>
        /// <param name="privateKey">The private key object being generated which will be the one holding the configured GenKey flags.</param>
        public static void SetGenKeyFlags(this CERTENROLLLib.CX509PrivateKey privateKey)
        {
            int userProtectedFlag = 0x2;
            int keyLength = 2048;

            // GenKey flags: key length in the upper 16 bits, protection flag in the lower bits
            int genKeyFlags = keyLength << 16;
            genKeyFlags = genKeyFlags | userProtectedFlag;

            privateKey.KeyProtection = (userProtectedFlag & genKeyFlags) != 0
                ? X509PrivateKeyProtection.XCN_NCRYPT_UI_PROTECT_KEY_FLAG
                : X509PrivateKeyProtection.XCN_NCRYPT_UI_NO_PROTECTION_FLAG;
            privateKey.ExportPolicy = X509PrivateKeyExportFlags.XCN_NCRYPT_ALLOW_EXPORT_NONE;
            privateKey.Length = genKeyFlags >> 16;
        }

    }
}
