/*
 * Implements ICrypto on the Windows certificate enrollment COM libraries. GetCsp lists the
 * machine's legacy RSA providers, optionally filtered, and IsHardwareDeviceFromName applies the
 * same hardware test to one provider name. CreateRequest creates a 2048-bit key in the chosen
 * provider and returns a base64 PKCS#10 request; Request's extension methods add the template,
 * QcStatement and optional SAN extensions. SendRequest submits that text to the CA named in app
 * settings and returns the issued chain or null. InstallCertificate puts a CA response into the
 * current user's store and returns an empty string or a message.
 */
using System.Collections.Generic;
using Evnetra.PKI.Signer.Cryptography.Localization;
using Evnetra.PKI.Signer.Support;

namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public class NetCrypto : ICrypto
    {
        public enum CspOption
        {
            All = 0,
            SoftwareOnly = 1,
            HardwareOnly = 2
        }

        /// <summary>
        /// True asks for hardware providers only and false asks for all of them, so this overload
        /// never yields SoftwareOnly.
        /// </summary>
        public IList<string> GetCsp(bool filterSoftwareProviders)
        {
            CspOption option = CspOption.All;
            if (filterSoftwareProviders) option = CspOption.HardwareOnly;
            return GetCsp(option);
        }

        public IList<string> GetCsp(CspOption CSPoption)
        {
            List<string> cspList = new List<string>();

            CERTENROLLLib.CCspInformationsClass cCspInformationsClass = new CERTENROLLLib.CCspInformationsClass();
            cCspInformationsClass.AddAvailableCsps();

            for (int i = 0; i < cCspInformationsClass.Count; i++)
            {
                // Only legacy CryptoAPI providers are listed, and CNG key storage providers are
                // skipped.
                if (cCspInformationsClass.get_ItemByIndex(i).LegacyCsp)
                {
                    CERTENROLLLib.CCspInformation cCspInformation = cCspInformationsClass.get_ItemByIndex(i);
                    string name = cCspInformation.Name;

                    // Providers with no algorithm named rsa are left out whatever the option.
                    if (IsRsaProvider(cCspInformation))
                    {
                        // HardwareOnly drops providers that fail IsHardwareProvider, and
                        // SoftwareOnly drops those that pass it. All keeps both groups in
                        // enumeration order.
                        if (CSPoption == CspOption.HardwareOnly && !(IsHardwareProvider(cCspInformation))) continue;
                        if (CSPoption == CspOption.SoftwareOnly && IsHardwareProvider(cCspInformation)) continue;
                        cspList.Add(name);
                    }
                }
            }

            return cspList;
        }

        /// <summary>
        /// Returns true at the first algorithm whose name equals rsa, ignoring case. An empty list
        /// gives false.
        /// </summary>
        private bool IsRsaProvider(CERTENROLLLib.CCspInformation cCspInformation)
        {
            CERTENROLLLib.ICspAlgorithms cspAlgorithms = cCspInformation.CspAlgorithms;
            foreach (CERTENROLLLib.ICspAlgorithm cspAlgorithm in cspAlgorithms)
                if (cspAlgorithm.Name.ToLowerInvariant() == "rsa") return true;
            return false;
        }

        private bool IsHardwareProvider(CERTENROLLLib.CCspInformation cCspInformation)
        {
            // Hardware means a hardware device that is not also flagged as software, or any
            // removable device. For example, a provider with IsHardwareDevice and IsSoftwareDevice
            // both true that is not removable counts as software.
            return (cCspInformation.IsHardwareDevice && !cCspInformation.IsSoftwareDevice) || cCspInformation.IsRemovable;
        }

        /// <summary>
        /// The objects are set up in a fixed order: provider, private key, PKCS#10 built from that
        /// key, extensions and subject, then the enrollment object that encodes it. An
        /// idCertificateRequestType of 1 adds an email SAN, 2 adds a SAN with CUIL, name and job
        /// title, and any other value adds neither.
        /// </summary>
        public string CreateRequest(string provider, string distinguishedNameToEncode, string sanRfc822, string name, string cuit, string jobTitle, int idCertificateRequestType, string templateName)
        {
            CERTENROLLLib.CX509CertificateRequestPkcs10Class objPKCS10 = new CERTENROLLLib.CX509CertificateRequestPkcs10Class();
            CERTENROLLLib.CX509PrivateKeyClass objPrivateKey = new CERTENROLLLib.CX509PrivateKeyClass();
            CERTENROLLLib.CCspInformationClass objCSP = new CERTENROLLLib.CCspInformationClass();
            CERTENROLLLib.CCspInformationsClass objCSPs = new CERTENROLLLib.CCspInformationsClass();
            CERTENROLLLib.CX500DistinguishedNameClass objDN = new CERTENROLLLib.CX500DistinguishedNameClass();
            CERTENROLLLib.CX509EnrollmentClass objEnroll = new CERTENROLLLib.CX509EnrollmentClass();
            CERTENROLLLib.CX509ExtensionKeyUsageClass keyUsageExtension = new CERTENROLLLib.CX509ExtensionKeyUsageClass();
            CERTENROLLLib.CAlternativeNameClass altname = new CERTENROLLLib.CAlternativeNameClass();

            try
            {
                // Inicializamos el proveedor CSPName (Microsoft Enhance Cryptographic Provider v1.0)
                objCSP.InitializeFromName(string.IsNullOrEmpty(provider) ? "Microsoft Enhanced Cryptographic Provider v1.0" : provider);
                // The collection holds only the chosen provider, which ties key creation to it.
                objCSPs.Add(objCSP);

                // Inicializamos la llave privada
                objPrivateKey.Length = 2048;
                // The key exchange spec lets the same RSA key both sign and encrypt, which matches
                // the key usage bits added below.
                objPrivateKey.KeySpec = CERTENROLLLib.X509KeySpec.XCN_AT_KEYEXCHANGE;
                objPrivateKey.KeyUsage = CERTENROLLLib.X509PrivateKeyUsageFlags.XCN_NCRYPT_ALLOW_ALL_USAGES;
                // The key is created in the user context, in line with the ContextUser request
                // below and the user-store install in InstallCertificate.
                objPrivateKey.MachineContext = false;
                objPrivateKey.CspInformations = objCSPs;
                // Name and type come from the initialized provider, so when no provider is given
                // the fallback name is the one used.
                objPrivateKey.ProviderName = objCSP.Name;
                objPrivateKey.ProviderType = objCSP.Type;

                // Configuramos la generacion de la llave privada
                objPrivateKey.SetGenKeyFlags();

                // Generamos el par de llaves
                objPrivateKey.Create();

                // Inicializamos el request desde la llave privada
                objPKCS10.InitializeFromPrivateKey(CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser, objPrivateKey, string.Empty);

                // Agregamos el template del certificado
                objPKCS10.AddCertTypeToRequestEx(templateName);

                // KeyUsage: Digital Signature + Non Repudiation + Key Encipherment + Data Encipherment + Key Agreement + Encipher Only + Decipher Only
                keyUsageExtension.InitializeEncode(CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_NON_REPUDIATION_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_KEY_AGREEMENT_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_ENCIPHER_ONLY_KEY_USAGE |
                                                   CERTENROLLLib.X509KeyUsageFlags.XCN_CERT_DECIPHER_ONLY_KEY_USAGE);
                objPKCS10.X509Extensions.Add((CERTENROLLLib.CX509Extension)keyUsageExtension);

                // Agregamos el QcStatement
                objPKCS10.AddQcStatement(!(objCSP.IsHardwareDevice));

                // Se carga en el subject del request el DN
                objDN.Encode(distinguishedNameToEncode, CERTENROLLLib.X500NameFlags.XCN_CERT_NAME_STR_NONE);
                // The DN text is read in the standard X.500 string form. A string that Encode
                // rejects throws and leaves through the outer catch.
                objPKCS10.Subject = objDN;

                
                // Se carga en el la extension SubjectAlternativeName el correo electrónico (RFC 822 Name)
                if (idCertificateRequestType == 1)
                    objPKCS10.AddSanWithRfc822ToRequest(altname, sanRfc822);


                // Se carga en el la extension SubjectAlternativeName la información legal del suscriptor
                if (idCertificateRequestType == 2)
                    objPKCS10.AddSanToRequest_Legal(altname, cuit, name, jobTitle);


                // Se configura el hash
                try
                {
                    // SHA-256 is tried first. An exception from any of these three calls, not only
                    // a hash error, sends the same objects through the SHA-1 retry below.
                    objPKCS10.SetHashAlgorithm();
                    objEnroll.InitializeFromRequest(objPKCS10);
                    // Returns base64 text wrapped in certificate request header lines.
                    return objEnroll.CreateRequest(CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64REQUESTHEADER);
                }
                catch (System.Exception)
                {
                    objPKCS10.SetHashAlgorithm(Request.hashAlg.sha1);
                    objEnroll.InitializeFromRequest(objPKCS10);
                    return objEnroll.CreateRequest(CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_BASE64REQUESTHEADER);
                } 
            }
            catch (System.Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Determines whether a CSP/SSP represents a hardware device
        /// </summary>
        /// <param name="providerName">Name of the provider to test for</param>
        public bool IsHardwareDeviceFromName(string providerName)
        {
            var cCspInformationClass = new CERTENROLLLib.CCspInformationClass();
            // Lookup failures are not caught here, so they throw to the caller.
            cCspInformationClass.InitializeFromName(providerName);
            return IsHardwareProvider(cCspInformationClass);
        }

        [System.Obsolete]
        public string SendRequest(string request)
        {
            CERTCLIENTLib.CCertRequest objCertRequestDisp = new CERTCLIENTLib.CCertRequestClass();
            try
            {
                // The CA configuration, "host\CA name", is the appSettings value CAConfig.
                string config = System.Configuration.ConfigurationManager.AppSettings["CAConfig"];
                // Submits the base64 request with no extra attributes. The result is the CA's
                // disposition code.
                int submitResult = objCertRequestDisp.Submit(RequestFlags.CR_IN_BASE64, request, null, config);
                // Only an issued disposition reaches GetCertificate. Pending and all other results
                // are logged and return null, so the return value alone cannot tell them apart.
                if (RequestFlags.CR_DISP_ISSUED != submitResult)
                {
                    string message = objCertRequestDisp.GetDispositionMessage();
                    if (RequestFlags.CR_DISP_UNDER_SUBMISSION == submitResult)
                    {
                        Log.InApp.Write("The submission is pending: " + message);
                        return null;
                    }

                    Log.InApp.Write("The submission failed: " + message);
                    Log.InApp.Write("Last status: " + objCertRequestDisp.GetLastStatus().ToString());
                    return null;
                }

                // Returns the issued certificate with its chain in base64, which
                // InstallCertificate can take as its response.
                return objCertRequestDisp.GetCertificate(RequestFlags.CR_OUT_BASE64 | RequestFlags.CR_OUT_CHAIN);
            }
            catch (System.Exception ex)
            {
                // Exceptions are written only to the crypto log, and the method then falls through
                // to null.
                Log.InCrypto.Write(ex.Message);
            }
            return null;
            
        }

        /// <summary>
        /// Install the certificate response in the user store
        /// </summary>
        public string InstallCertificate(string response)
        {
            CERTENROLLLib.CX509Enrollment pEnroll = new CERTENROLLLib.CX509EnrollmentClass();
            try
            {
                // Uses the same user context as the request, so the response goes into the current
                // user's store.
                pEnroll.Initialize(CERTENROLLLib.X509CertificateEnrollmentContext.ContextUser);
                // AllowNone keeps the default restrictions, so an untrusted root fails with a COM
                // error handled below. ANY accepts the response as base64 or binary.
                pEnroll.InstallResponse(CERTENROLLLib.InstallResponseRestrictionFlags.AllowNone, response, CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_ANY, null);
                Log.InApp.Write("Certificate installed!");
                Log.InCrypto.Write(response);
                // An empty string means success; any other result is text to show the user.
                return string.Empty;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
                Log.InCrypto.Write(ex.Message);
                // Two codes each lead to the trust message and the pending-request message, and
                // one code leads to the revoked message.
                switch (ex.ErrorCode)
                {
                    case CertificateAuthorityError.NO_TRUSTED_CA:
                    case CertificateAuthorityError.NO_TRUSTED_CA_64:
                        return Message.Error.NoTrustedCa;
                    case CertificateAuthorityError.NO_PENDING_REQUEST_XP:
                    case CertificateAuthorityError.NO_PENDING_REQUEST_SEVEN_32_64:
                        return Message.Error.NoPendingRequest;
                    case CertificateAuthorityError.CERTIFICATE_REVOKED_SEVEN:
                        return Message.Error.RevokedCertificate;
                    // A zero code is reported as InstallSuccess, whereas the normal path returns
                    // an empty string.
                    case 0:
                        return Message.InstallSuccess;
                }

                // Any other code yields SomethingGoesWrong followed by the code and the COM
                // message. Exceptions other than COMException are not caught.
                return Message.Error.SomethingGoesWrong + ex.ErrorCode + " " + ex.Message;
            }
        }
    }
}
