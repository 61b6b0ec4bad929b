namespace Evnetra.PKI.Signer.Cryptography.Net
{
    /// <summary>
    /// Numeric flags and disposition codes used by the certificate request client calls.
    /// </summary>
    public static class RequestFlags
    {
        // Flags for calls to the ICertConfig2::GetConfig method
        public const int CC_DEFAULTCONFIG = 0x00;
        public const int CC_UIPICKCONFIG = 0x01;

        // Flags for calls to the ICertRequest2::Submit method
        public const int CR_IN_BASE64 = 0x01;
        public const int CR_IN_FORMATANY = 0x0;
        public const int CR_IN_PKCS10 = 0x00000100;

        // Flags for calls to the ICertRequest::Submit method
        public const int CR_DISP_ISSUED = 0x3;
        public const int CR_DISP_UNDER_SUBMISSION = 0x00000005;

        public const int CR_OUT_BASE64 = 0x01;
        public const int CR_OUT_CHAIN = 0x00000100;

    }
}
