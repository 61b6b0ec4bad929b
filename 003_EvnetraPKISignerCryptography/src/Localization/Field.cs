/*
 * String keys for certificate request fields. Several values differ from their constant names:
 * DistinguishedName is "DistinguishName", Name is "Nombre" and Cuit is "Cuil". Reference the
 * constants rather than retyping the strings.
 */
namespace Evnetra.PKI.Signer.Cryptography.Localization
{
    public static class Field
    {
        public const string CertificateResponse = "CertFullResponse";
        public const string StatusId = "IdCertificateRequestStatus";
        public const string RequestId = "RequestId";
        public const string DistinguishedName = "DistinguishName";
        public const string Email = "Email";
        public const string Template = "TemplateName";
        public const string Name = "Nombre";
        public const string JobTitle = "JobTitle";
        public const string CertificateRequestType = "IdCertificateRequestType";
        public const string Cuit = "Cuil";
    }
}
