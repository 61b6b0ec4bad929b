// Stand-in for CryptoActiveX, the signing ActiveX component: signs text with the personal certificate
// of the user store stand-in that has the given serial number and issuer.
using System;
using System.Linq;
using System.Text;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Collections;

namespace CryptoActiveX
{
    public class Signer
    {
        public string Issuer { get; set; }
        public string CertSerialNumber { get; set; }

        /// <summary>
        /// Base64 CMS SignedData of the UTF-8 text, SHA-256, with the content attached.
        /// </summary>
        public string SignText(string text)
        {
            var serialNumber = new BigInteger(CertSerialNumber, 16);
            var (certificate, key) = UserStore.Personal().FirstOrDefault(p => p.Certificate.SerialNumber.Equals(serialNumber)
                && (string.Equals(p.Certificate.IssuerDN.ToString(), Issuer, StringComparison.OrdinalIgnoreCase)
                    || p.Certificate.IssuerDN.GetValueList(X509Name.CN).Contains(Issuer, StringComparer.OrdinalIgnoreCase)));
            if (certificate == null)
                throw new InvalidOperationException("No personal certificate with serial number " + CertSerialNumber + " issued by " + Issuer + " is installed.");

            var generator = new CmsSignedDataGenerator();
            generator.AddSigner(key, certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificates(CollectionUtilities.CreateStore(new[] { certificate }));
            return Convert.ToBase64String(generator.Generate(new CmsProcessableByteArray(Encoding.UTF8.GetBytes(text)), true).GetEncoded());
        }
    }
}
