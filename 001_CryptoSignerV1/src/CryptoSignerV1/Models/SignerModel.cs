/*
 * Input and output shapes for the signing action; the controller fills ErrorMsg only when no body
 * arrived, leaving TextSigned and CertSerialNumber empty in that case.
 */
namespace CryptoSignerV1.Models
{
    public class SignerModel
    {
        public string issuer { get; set; }
        public string text { get; set; }
        public string certSerialNumber { get; set; }
    }

    class SignerResponse
    {
        public string TextSigned { get; set; }
        public string CertSerialNumber { get; set; }
        public string ErrorMsg { get; set; }

        public SignerResponse(string textSigned, string certSerialnumber, string errorMsg)
        {
            TextSigned = textSigned;
            CertSerialNumber = certSerialnumber;
            ErrorMsg = errorMsg;
        }
    }
}
