// Stand-in for CERTCLIENTLib, the Windows CA client, together with the CA it reaches: a "host\CA name"
// on this machine issues from a stand-in CA "CN=<CA name>" whose key and self-signed root are made on
// first use and kept in the user store stand-in (the root also as a .cer file there, for a user to
// trust); any other host is unreachable.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using ContentInfo = Org.BouncyCastle.Asn1.Cms.ContentInfo;
using SignedData = Org.BouncyCastle.Asn1.Cms.SignedData;

namespace CERTCLIENTLib
{
    public class CCertRequest
    {
        private const int Denied = 2;
        private const int Issued = 3;
        private const int RPC_S_SERVER_UNAVAILABLE = unchecked((int)0x800706BA);
        private const int NTE_BAD_SIGNATURE = unchecked((int)0x80090006);

        private string _dispositionMessage;
        private int _lastStatus;
        private X509Certificate _certificate;
        private X509Certificate _root;

        public int Submit(int Flags, string strRequest, string strAttributes, string strConfig)
        {
            string[] config = strConfig.Split('\\');
            if (!new[] { "localhost", "127.0.0.1", Dns.GetHostName() }.Contains(config[0], StringComparer.OrdinalIgnoreCase))
                throw new COMException("CCertRequest::Submit: The RPC server is unavailable. " + strConfig, RPC_S_SERVER_UNAVAILABLE);

            Pkcs10CertificationRequest request;
            try
            {
                request = new Pkcs10CertificationRequest(UserStore.FromBase64(strRequest));
                if (!request.Verify())
                    throw new InvalidKeyException("The request's signature does not verify.");
            }
            catch (Exception e)
            {
                _dispositionMessage = "Denied by Policy Module: " + e.Message;
                _lastStatus = e is InvalidKeyException ? NTE_BAD_SIGNATURE : e.HResult;
                return Denied;
            }

            AsymmetricKeyParameter caKey = CertificateAuthority(config[1], out _root);
            _certificate = Issue(_root.SubjectDN, request.GetCertificationRequestInfo().Subject, request.GetPublicKey(),
                1, request.GetRequestedExtensions(), caKey);
            _dispositionMessage = "Issued";
            _lastStatus = 0;
            return Issued;
        }

        public string GetDispositionMessage() => _dispositionMessage;

        public int GetLastStatus() => _lastStatus;

        /// <summary>
        /// The issued certificate with its chain, as base64 PKCS#7.
        /// </summary>
        public string GetCertificate(int Flags)
        {
            var certificates = new DerSet(_certificate.CertificateStructure, _root.CertificateStructure);
            var signedData = new SignedData(new DerSet(), new ContentInfo(PkcsObjectIdentifiers.Data, null), certificates, null, new DerSet());
            return Convert.ToBase64String(new ContentInfo(PkcsObjectIdentifiers.SignedData, signedData).GetDerEncoded());
        }

        private static AsymmetricKeyParameter CertificateAuthority(string name, out X509Certificate root)
        {
            string path = Path.Combine(UserStore.Folder("CA"), name + ".pem");
            if (!File.Exists(path))
            {
                AsymmetricCipherKeyPair key = UserStore.CreateKey(2048);
                var subject = new X509Name("CN=" + name);
                var extensions = new X509ExtensionsGenerator();
                extensions.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                extensions.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign));
                root = Issue(subject, subject, key.Public, 10, extensions.Generate(), key.Private);
                UserStore.Write(path, root, key.Private);
                File.WriteAllBytes(Path.ChangeExtension(path, ".cer"), root.GetEncoded());
            }
            var items = UserStore.Read(path);
            root = (X509Certificate)items[0];
            return ((AsymmetricCipherKeyPair)items[1]).Private;
        }

        private static X509Certificate Issue(X509Name issuer, X509Name subject, AsymmetricKeyParameter publicKey, int years,
            X509Extensions extensions, AsymmetricKeyParameter signingKey)
        {
            var generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(new BigInteger(128, new SecureRandom()).SetBit(127));
            generator.SetIssuerDN(issuer);
            generator.SetSubjectDN(subject);
            generator.SetNotBefore(DateTime.UtcNow.AddMinutes(-5));
            generator.SetNotAfter(DateTime.UtcNow.AddYears(years));
            generator.SetPublicKey(publicKey);
            foreach (DerObjectIdentifier oid in extensions?.ExtensionOids ?? Enumerable.Empty<DerObjectIdentifier>())
                generator.AddExtension(oid, extensions.GetExtension(oid).IsCritical, extensions.GetExtension(oid).GetParsedValue());
            return generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", signingKey));
        }
    }
    public class CCertRequestClass : CCertRequest { }
}
