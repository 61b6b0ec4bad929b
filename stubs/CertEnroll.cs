// Stand-in for CERTENROLLLib, the Windows CertEnroll COM library: a small provider table standing for
// this machine's installed providers, RSA keys, the PKCS#10 request with its extensions, and
// InstallResponse into the user store stand-in. BouncyCastle does the ASN.1 and the signatures; errors
// are COMExceptions, as CertEnroll's are.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Utilities.Encoders;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace CERTENROLLLib
{
    public enum X509CertificateEnrollmentContext { ContextUser = 1 }
    public enum X509KeySpec { XCN_AT_KEYEXCHANGE = 1 }
    public enum X509PrivateKeyUsageFlags { XCN_NCRYPT_ALLOW_ALL_USAGES = 0xffffff }
    public enum X509PrivateKeyProtection { XCN_NCRYPT_UI_NO_PROTECTION_FLAG = 0, XCN_NCRYPT_UI_PROTECT_KEY_FLAG = 1 }
    public enum X509PrivateKeyExportFlags { XCN_NCRYPT_ALLOW_EXPORT_NONE = 0 }
    public enum X509ProviderType { XCN_PROV_NONE = 0, XCN_PROV_RSA_FULL = 1, XCN_PROV_DSS_DH = 13 }
    public enum X500NameFlags { XCN_CERT_NAME_STR_NONE = 0 }
    public enum EncodingType { XCN_CRYPT_STRING_BASE64REQUESTHEADER = 3, XCN_CRYPT_STRING_ANY = 7, XCN_CRYPT_STRING_HEX_ANY = 8 }
    public enum AlternativeNameType { XCN_CERT_ALT_NAME_RFC822_NAME = 2 }
    public enum InstallResponseRestrictionFlags { AllowNone = 0 }

    /// <summary>
    /// The X.509 key usage bits, as KeyUsage encodes them.
    /// </summary>
    [Flags]
    public enum X509KeyUsageFlags
    {
        XCN_CERT_ENCIPHER_ONLY_KEY_USAGE = 0x01,
        XCN_CERT_KEY_AGREEMENT_KEY_USAGE = 0x08,
        XCN_CERT_DATA_ENCIPHERMENT_KEY_USAGE = 0x10,
        XCN_CERT_KEY_ENCIPHERMENT_KEY_USAGE = 0x20,
        XCN_CERT_NON_REPUDIATION_KEY_USAGE = 0x40,
        XCN_CERT_DIGITAL_SIGNATURE_KEY_USAGE = 0x80,
        XCN_CERT_DECIPHER_ONLY_KEY_USAGE = 0x8000
    }

    static class HResult
    {
        public const int E_INVALIDARG = unchecked((int)0x80070057);
        public const int NTE_BAD_PROVIDER = unchecked((int)0x80090013);
        public const int CRYPT_E_NOT_FOUND = unchecked((int)0x80092004);
        public const int CRYPT_E_INVALID_X500_STRING = unchecked((int)0x80092023);
        public const int CRYPT_E_ASN1_BADTAG = unchecked((int)0x8009310B);
        public const int CERT_E_CHAINING = unchecked((int)0x800B010A);
    }

    public interface ICspAlgorithm { string Name { get; } }
    public interface ICspAlgorithms : IEnumerable { }
    class CspAlgorithm : ICspAlgorithm { public string Name { get; set; } }
    class CspAlgorithms : List<ICspAlgorithm>, ICspAlgorithms { }

    public class CCspInformation
    {
        /// <summary>
        /// The providers that stand for the ones installed on this machine.
        /// </summary>
        internal static readonly CCspInformation[] Installed =
        {
            new CCspInformation("Microsoft Enhanced Cryptographic Provider v1.0", X509ProviderType.XCN_PROV_RSA_FULL, true, false, false, "RSA"),
            new CCspInformation("Microsoft Base Smart Card Crypto Provider", X509ProviderType.XCN_PROV_RSA_FULL, true, true, true, "RSA"),
            new CCspInformation("Microsoft Enhanced DSS and Diffie-Hellman Cryptographic Provider", X509ProviderType.XCN_PROV_DSS_DH, true, false, false, "DSA", "DH"),
            new CCspInformation("Microsoft Software Key Storage Provider", X509ProviderType.XCN_PROV_NONE, false, false, false, "RSA")
        };

        public string Name { get; private set; }
        public X509ProviderType Type { get; private set; }
        public bool LegacyCsp { get; private set; }
        public bool IsHardwareDevice { get; private set; }
        public bool IsSoftwareDevice => !IsHardwareDevice;
        public bool IsRemovable { get; private set; }
        public ICspAlgorithms CspAlgorithms { get; private set; }

        protected CCspInformation() { }

        private CCspInformation(string name, X509ProviderType type, bool legacy, bool hardware, bool removable, params string[] algorithms)
        {
            Name = name;
            Type = type;
            LegacyCsp = legacy;
            IsHardwareDevice = hardware;
            IsRemovable = removable;
            var list = new CspAlgorithms();
            list.AddRange(algorithms.Select(a => new CspAlgorithm { Name = a }));
            CspAlgorithms = list;
        }

        public void InitializeFromName(string strName)
        {
            CCspInformation installed = Installed.FirstOrDefault(p => p.Name == strName)
                ?? throw new COMException("CCspInformation::InitializeFromName: Invalid provider specified: " + strName, HResult.NTE_BAD_PROVIDER);
            Name = installed.Name;
            Type = installed.Type;
            LegacyCsp = installed.LegacyCsp;
            IsHardwareDevice = installed.IsHardwareDevice;
            IsRemovable = installed.IsRemovable;
            CspAlgorithms = installed.CspAlgorithms;
        }
    }
    public class CCspInformationClass : CCspInformation { }

    public class CCspInformations : List<CCspInformation>
    {
        public void AddAvailableCsps() => AddRange(CCspInformation.Installed);
        public CCspInformation get_ItemByIndex(int Index) => this[Index];
    }
    public class CCspInformationsClass : CCspInformations { }

    public class CX509PrivateKey
    {
        internal AsymmetricCipherKeyPair KeyPair;
        public int Length { get; set; }
        public X509KeySpec KeySpec { get; set; }
        public X509PrivateKeyUsageFlags KeyUsage { get; set; }
        public bool MachineContext { get; set; }
        public CCspInformations CspInformations { get; set; }
        public string ProviderName { get; set; }
        public X509ProviderType ProviderType { get; set; }
        public X509PrivateKeyProtection KeyProtection { get; set; }
        public X509PrivateKeyExportFlags ExportPolicy { get; set; }

        public void Create() => KeyPair = UserStore.CreateKey(Length);
    }
    public class CX509PrivateKeyClass : CX509PrivateKey { }

    public class CObjectId
    {
        internal DerObjectIdentifier Oid;

        public void InitializeFromValue(string strValue)
        {
            try { Oid = new DerObjectIdentifier(strValue); }
            catch (Exception e) { throw new COMException("CObjectId::InitializeFromValue: " + e.Message, HResult.E_INVALIDARG); }
        }
    }
    public class CObjectIdClass : CObjectId { }

    public class CX500DistinguishedName
    {
        internal X509Name Name;

        public void Encode(string strName, X500NameFlags NameFlags)
        {
            try { Name = new X509Name(strName); }
            catch (Exception e) { throw new COMException("CX500DistinguishedName::Encode: " + e.Message, HResult.CRYPT_E_INVALID_X500_STRING); }
        }
    }
    public class CX500DistinguishedNameClass : CX500DistinguishedName { }

    public class CX509Extension
    {
        internal DerObjectIdentifier Oid;
        internal byte[] Value;

        /// <summary>
        /// Hex digits are read in pairs; white space between them is skipped.
        /// </summary>
        public void Initialize(CObjectId pObjectId, EncodingType Encoding, string strEncodedData)
        {
            Oid = pObjectId.Oid;
            Value = Hex.Decode(strEncodedData);
        }

        protected void Encode(DerObjectIdentifier oid, Asn1Encodable value)
        {
            Oid = oid;
            Value = value.GetDerEncoded();
        }
    }
    public class CX509ExtensionClass : CX509Extension { }
    public class CX509Extensions : List<CX509Extension> { }

    public class CX509ExtensionKeyUsageClass : CX509Extension
    {
        public void InitializeEncode(X509KeyUsageFlags UsageFlags) => Encode(X509Extensions.KeyUsage, new KeyUsage((int)UsageFlags));
    }

    public class CX509ExtensionTemplateName : CX509Extension
    {
        public void InitializeEncode(string strTemplateName)
        {
            if (string.IsNullOrEmpty(strTemplateName))
                throw new COMException("CX509ExtensionTemplateName::InitializeEncode: The template name is empty", HResult.E_INVALIDARG);
            Encode(new DerObjectIdentifier("1.3.6.1.4.1.311.20.2"), new DerBmpString(strTemplateName));
        }
    }
    public class CX509ExtensionTemplateNameClass : CX509ExtensionTemplateName { }

    public class CX509ExtensionTemplate : CX509Extension
    {
        public void InitializeEncode(CObjectId pTemplateOid, int MajorVersion, int MinorVersion)
            => Encode(new DerObjectIdentifier("1.3.6.1.4.1.311.21.7"), new DerSequence(pTemplateOid.Oid, DerInteger.ValueOf(MajorVersion), DerInteger.ValueOf(MinorVersion)));
    }
    public class CX509ExtensionTemplateClass : CX509ExtensionTemplate { }

    public class CAlternativeName
    {
        internal GeneralName Name;

        /// <summary>
        /// CertEnroll numbers the alternative name types from 1, one above their ASN.1 tags.
        /// </summary>
        public void InitializeFromString(AlternativeNameType Type, string strValue) => Name = new GeneralName((int)Type - 1, strValue);
    }
    public class CAlternativeNameClass : CAlternativeName { }
    public class CAlternativeNames : List<CAlternativeName> { }
    public class CAlternativeNamesClass : CAlternativeNames { }

    public class CX509ExtensionAlternativeNamesClass : CX509Extension
    {
        public void InitializeEncode(CAlternativeNames pValue)
            => Encode(X509Extensions.SubjectAlternativeName, new GeneralNames(pValue.Select(n => n.Name).ToArray()));
    }

    public class CX509CertificateRequestPkcs10
    {
        internal CX509PrivateKey PrivateKey;
        public CX509Extensions X509Extensions { get; } = new CX509Extensions();
        public CX500DistinguishedName Subject { get; set; }
        public CObjectId HashAlgorithm { get; set; }

        public void InitializeFromPrivateKey(X509CertificateEnrollmentContext Context, CX509PrivateKey pPrivateKey, string strTemplateName)
            => PrivateKey = pPrivateKey;
    }
    public class CX509CertificateRequestPkcs10Class : CX509CertificateRequestPkcs10 { }

    public class CX509Enrollment
    {
        private CX509CertificateRequestPkcs10 _request;

        public void Initialize(X509CertificateEnrollmentContext Context) { }

        public void InitializeFromRequest(CX509CertificateRequestPkcs10 pRequest) => _request = pRequest;

        /// <summary>
        /// Signs the request with its key and keeps the key as a pending request in the user store.
        /// </summary>
        public string CreateRequest(EncodingType Encoding)
        {
            var extensions = new X509ExtensionsGenerator();
            foreach (CX509Extension extension in _request.X509Extensions)
                extensions.AddExtension(extension.Oid, false, extension.Value);
            var attributes = new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions.Generate())));
            AsymmetricCipherKeyPair key = _request.PrivateKey.KeyPair;
            string algorithm = DigestUtilities.GetAlgorithmName(_request.HashAlgorithm.Oid).Replace("-", "") + "WITHRSA";
            var pkcs10 = new Pkcs10CertificationRequest(new Asn1SignatureFactory(algorithm, key.Private), _request.Subject.Name, key.Public, attributes);
            UserStore.AddPendingRequest(key);
            return "-----BEGIN NEW CERTIFICATE REQUEST-----\r\n" + Convert.ToBase64String(pkcs10.GetEncoded(), Base64FormattingOptions.InsertLineBreaks)
                + "\r\n-----END NEW CERTIFICATE REQUEST-----\r\n";
        }

        /// <summary>
        /// Takes PEM, base64 or binary, one certificate or a PKCS#7 chain, and installs the certificate
        /// whose key waits as a pending request, once its chain ends in a root that the user trusts.
        /// </summary>
        public void InstallResponse(InstallResponseRestrictionFlags Restrictions, string strResponse, EncodingType Encoding, string strPassword)
        {
            IList<X509Certificate> certificates;
            try
            {
                byte[] response;
                try { response = UserStore.FromBase64(strResponse); }
                catch (FormatException) { response = System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(strResponse); }
                certificates = new Org.BouncyCastle.X509.X509CertificateParser().ReadCertificates(response);
            }
            catch (Exception e)
            {
                throw new COMException("CX509Enrollment::InstallResponse: ASN1 bad tag value met. " + e.Message, HResult.CRYPT_E_ASN1_BADTAG);
            }
            if (certificates.Count == 0)
                throw new COMException("CX509Enrollment::InstallResponse: ASN1 bad tag value met.", HResult.CRYPT_E_ASN1_BADTAG);

            X509Certificate certificate = certificates.FirstOrDefault(UserStore.HasPendingRequest)
                ?? throw new COMException("CX509Enrollment::InstallResponse: Cannot find object or property: no pending request", HResult.CRYPT_E_NOT_FOUND);

            var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            store.Open(OpenFlags.ReadOnly);
            var trusted = store.Certificates.Cast<X509Certificate2>().Select(c => Convert.ToBase64String(c.RawData)).ToList();
            store.Close();
            for (X509Certificate link = certificate; !trusted.Contains(Convert.ToBase64String(link.GetEncoded()));)
            {
                link = certificates.FirstOrDefault(c => !c.Equals(link) && c.SubjectDN.Equivalent(link.IssuerDN) && Signs(c, link))
                    ?? throw new COMException("CX509Enrollment::InstallResponse: A certificate chain could not be built to a trusted root authority.", HResult.CERT_E_CHAINING);
            }
            UserStore.InstallPersonal(certificate);
        }

        private static bool Signs(X509Certificate issuer, X509Certificate certificate)
        {
            try { certificate.Verify(issuer.GetPublicKey()); return true; }
            catch (Exception) { return false; }
        }
    }
    public class CX509EnrollmentClass : CX509Enrollment { }
}
