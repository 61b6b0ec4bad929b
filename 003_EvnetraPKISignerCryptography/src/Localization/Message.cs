/*
 * Spanish texts shown to users for results, disclaimers and provider selection, with error texts
 * kept in the nested Error class. NetCrypto.InstallCertificate returns InstallSuccess,
 * NoTrustedCa, NoPendingRequest, RevokedCertificate and SomethingGoesWrong as its result string.
 */
namespace Evnetra.PKI.Signer.Cryptography.Localization
{
    public static class Message
    {
        public const string RequestSuccess = "Su trámite ha sido completado con exito";
        /// <summary>
        /// Repeats RequestSuccess and adds that an email with download instructions will follow.
        /// </summary>
        public const string RenewSuccess = "Su trámite ha sido completado con exito. Recibirá un email con instrucciones para descargar su certificado.";
        public const string RequestFail = "Operación Inválida";
        public const string InstallSuccess = "Su certificado se ha instalado satisfactoriamente";
        public const string NoResults = "No se encontraron resultados";
        public const string Male = "MASCULINO";
        public const string Female = "FEMENINO";
        public const string OtherSex = "YOQUESE";
        public const string FIPSDisclaimer = "DECLARO QUE EL DISPOSITIVO CRIPTOGRÁFICO A UTILIZAR CUMPLE CON LOS REQUERIMIENTOS DE SEGURIDAD DE LA POLÍTICA DE CERTIFICACIÓN (FIPS 140-2 NIVEL 2 o SUPERIOR)";
        public const string RenewedDisclaimer = @"Declaro bajo juramento que todos los datos consignados en el certificado vigente no han cambiado y son actualmente válidos. ";
        public const string CSPDefault = "Selecione un dispositivo criptográfico para almacenar su certificado renovado";

        public static class Error
        {
            public const string NoResponse = "and the response?";
            /// <summary>
            /// Returned for either of the two trust codes in CertificateAuthorityError.
            /// </summary>
            public const string NoTrustedCa = "Para poder descargar su certificado, primero debe instalar el Certificado Raíz de la Autoridad Certificante como autoridad de confianza.";
            /// <summary>
            /// Returned for either of the two pending-request codes.
            /// </summary>
            public const string NoPendingRequest = "No existe un request pendiente de enrollment. La solicitud se ha realizado desde otro dispositivo o el certificado ya fué descargado";
            /// <summary>
            /// Returned for the revoked code.
            /// </summary>
            public const string RevokedCertificate = "El certificado que intenta descargar se encuentra revocado.";
            /// <summary>
            /// Ends with "Error:" and no space. InstallCertificate appends the numeric code, a
            /// space and the COM message, giving Error:&lt;code&gt; &lt;message&gt;.
            /// </summary>
            public const string SomethingGoesWrong = "Ha ocurrido un error con la descarga de su certificado. Error:";
            public const string CheckDisclaimer = @"Debe aceptar el acuerdo con suscriptores";
            public const string CSPRequired = @"Debe selecionar el proveedor de servicios criptográficos";
            public const string CommError = "Ocurrió un error en la comunicación con los servidores o los datos son inválidos. Intente la operación en unos minutos.";
            public const string Indeterminate = "Ocurrió un problema";

        }
    }
}
