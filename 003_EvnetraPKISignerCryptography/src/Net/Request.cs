using System.Text.RegularExpressions;

namespace Evnetra.PKI.Signer.Cryptography.Net
{
    public static class Request
    {
        /// <summary>
        /// Running total shared by GetSanSecuenceItem calls; being static, it is not safe when
        /// requests are built at the same time.
        /// </summary>
        private static int _sanSecuencebyteLength;

        public enum hashAlg
        {
            sha1,
            sha256
        }

        public static void SetHashAlgorithm(this CERTENROLLLib.CX509CertificateRequestPkcs10 request, hashAlg alg)
        {
            // The SHA-1 and SHA-256 OIDs.
            string alg1 = "1.3.14.3.2.26";
            string alg256 = "2.16.840.1.101.3.4.2.1";
            CERTENROLLLib.CObjectId hashAlgorithm = new CERTENROLLLib.CObjectIdClass();
            hashAlgorithm.InitializeFromValue(alg == hashAlg.sha1 ? alg1 : alg256);
            request.HashAlgorithm = hashAlgorithm;
        }

        public static void SetHashAlgorithm(this CERTENROLLLib.CX509CertificateRequestPkcs10 request)
        {
            SetHashAlgorithm(request, hashAlg.sha256);
        }

        /// <summary>
        /// First tries a template name extension; if that throws, treats the value as a template
        /// OID with version 0.0.
        /// </summary>
        public static void AddCertTypeToRequestEx(this CERTENROLLLib.CX509CertificateRequestPkcs10 request, string sCTEOID)
        {
            int majorVersion = 0;
            int minorVersion = 0;

            try
            {
                CERTENROLLLib.CX509ExtensionTemplateName extension = new CERTENROLLLib.CX509ExtensionTemplateNameClass();
                extension.InitializeEncode(sCTEOID);
                request.X509Extensions.Add((CERTENROLLLib.CX509Extension)extension);
            }
            catch
            {
                CERTENROLLLib.CObjectId objId = new CERTENROLLLib.CObjectIdClass();
                CERTENROLLLib.CX509ExtensionTemplate extension = new CERTENROLLLib.CX509ExtensionTemplateClass();
                objId.InitializeFromValue(sCTEOID);
                extension.InitializeEncode(objId, majorVersion, minorVersion);
                request.X509Extensions.Add((CERTENROLLLib.CX509Extension)extension);
            }
        }

        /// <summary>
        /// Adds the QcStatements extension to the request.
        /// Software key: 30 15 30 13 06 08 2B 06 01 05 05 07 0B 02 30 07 06 05 60 20 01 0A 01
        /// Hardware key: 30 16 30 14 06 08 2B 06 01 05 05 07 0B 02 30 08 06 06 60 20 01 0A 02 02
        /// </summary>
        /// <param name="request">PKCS#10 Certificate Request</param>
        /// <param name="isSoftware">True when the key is kept in software, false when it is kept in a hardware device</param>
        public static void AddQcStatement(this CERTENROLLLib.CX509CertificateRequestPkcs10 request, bool isSoftware)
        {
            CERTENROLLLib.CX509Extension extension = new CERTENROLLLib.CX509ExtensionClass();
            CERTENROLLLib.CObjectIdClass objectId = new CERTENROLLLib.CObjectIdClass();
            objectId.InitializeFromValue(Oid.QcStatement);

            // to avoid transferring arrays in Visual Basic, we directly set the DER encoded octet string
            const string softwareQCSTMT = "30 15 30 13 06 08 2B 06 01 05 05 07 0B 02 30 07 06 05 60 20 01 0A 01";
            const string hardwareQCSTMT = "30 16 30 14 06 08 2B 06 01 05 05 07 0B 02 30 08 06 06 60 20 01 0A 02 02";

            extension.Initialize(objectId, CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_HEX_ANY,
                isSoftware ? softwareQCSTMT : hardwareQCSTMT);

            request.X509Extensions.Add(extension);
        }

        /// <summary>
        /// Add a SAN (Subject Alternative Name) with an email address (RFC 822) to the request
        /// </summary>
        public static void AddSanWithRfc822ToRequest(this CERTENROLLLib.CX509CertificateRequestPkcs10Class request, CERTENROLLLib.CAlternativeNameClass altname, string sanRfc822)
        {
            // Initializing the caller's altname object changes its state.
            altname.InitializeFromString(CERTENROLLLib.AlternativeNameType.XCN_CERT_ALT_NAME_RFC822_NAME, sanRfc822);

            CERTENROLLLib.CAlternativeNamesClass altnames = new CERTENROLLLib.CAlternativeNamesClass();
            altnames.Add(altname);

            // Create the alternate names extension
            CERTENROLLLib.CX509ExtensionAlternativeNamesClass extension = new CERTENROLLLib.CX509ExtensionAlternativeNamesClass();
            extension.InitializeEncode(altnames);

            request.X509Extensions.Add((CERTENROLLLib.CX509Extension)extension);

        }

        /// <summary>
        /// Add a SAN (Subject Alternative Name) with data about the legal entity to the request
        /// </summary>
        public static void AddSanToRequest_Legal(this CERTENROLLLib.CX509CertificateRequestPkcs10Class objRequest, CERTENROLLLib.CAlternativeNameClass altname, string cuit, string name, string jobTitle)
        {
            // Obtenemos la ObjectId para la SAN.
            CERTENROLLLib.CObjectIdClass objectId = new CERTENROLLLib.CObjectIdClass();
            CERTENROLLLib.CX509Extension extension = new CERTENROLLLib.CX509ExtensionClass();
            objectId.InitializeFromValue(Oid.San);

            // Reset so that lengths left over from an earlier request do not carry into this one.
            _sanSecuencebyteLength = 0;

            // remove invalid characters for the DN.
            // [ ; \ / : * ? " < > | & ' ]
            cuit = "CUIL " + cuit.Replace("-", string.Empty).Replace(" ", string.Empty);
            Regex invalidCharacters = new Regex("[;\\\\/:*?\"<>|&']");

            const string rfcSerialNumberOid = "55 04 05";
            const string rfcCommonNameOid = "55 04 03";
            const string rfcTitleOid = "55 04 0C";
            string serialNumberItem = GetSanSecuenceItem(cuit, rfcSerialNumberOid);
            // Commas are removed from the name and the other listed characters become spaces.
            string commonNameItem = GetSanSecuenceItem(invalidCharacters.Replace(name, " ").Replace(",", string.Empty), rfcCommonNameOid);
            string cargoOficial = GetSanSecuenceItem(invalidCharacters.Replace(jobTitle, " "), rfcTitleOid);
            // el total de la longitud corresponde a los subitem (corresponde a la suma de todos los sanSecuenceByteLength de todos los subitems
            // y los literal "30 LENGTH" y "A4 LENGTH", que son dos items independientes: 
            // - uno es la cantidad de bytes de datos
            // - el otro, es de bytes adicionales en cada item
            
            string san = "30 " + Functions.DerLength(_sanSecuencebyteLength) +
                                  serialNumberItem +
                                  commonNameItem +
                                  cargoOficial;

            // Each wrapper's length is the byte count of the hex built so far. For an inner content
            // of 40 bytes, the headers are 30 28, then A4 2A, then 30 2C; from 128 bytes on they
            // take the long form, such as 30 81 A8.
            san = "A4 " + Functions.DerLength(san.Replace(" ", string.Empty).Length / 2) + san;
            san = "30 " + Functions.DerLength(san.Replace(" ", string.Empty).Length / 2) + san;

            extension.Initialize(objectId, CERTENROLLLib.EncodingType.XCN_CRYPT_STRING_HEX_ANY, san);
            objRequest.X509Extensions.Add(extension);
        }

        /// <summary>
        /// Builds the hex DER of one SAN directory name item (a Set holding a Sequence with the OID and the UTF8String value)
        /// </summary>
        private static string GetSanSecuenceItem(string itemValue, string oid)
        {
            int len = Functions.GetByteLen(itemValue);
            string valorEnBytes = Functions.StringToHex(itemValue);

            // The lengths are counted from the value length. For a 5-byte value, 0C adds 2 bytes,
            // the OID adds 5 and the Sequence header adds 2, giving Set 31 10, Sequence 30 0C and
            // a total of 16 = 11 + 5. The single-digit hex values rely on TwoDigitsHex padding.
            string san = "31 " + Functions.TwoDigitsHex(Functions.decimalToHex(9 + len), true);
            // The leading space gives a double space here, which the hex parser accepts.
            san = san + " 30 " + Functions.TwoDigitsHex(Functions.decimalToHex(7 + len), true);
            san = san + "06 03 " + oid;
            san = san + "0C " + Functions.TwoDigitsHex(Functions.decimalToHex(len), true) + valorEnBytes;

            _sanSecuencebyteLength = _sanSecuencebyteLength + (11 + len);

            return san;
        }
    }
}
