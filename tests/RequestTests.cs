/*
 * Checks how the API and NetCrypto list providers and build certificate requests. A created
 * request must be a valid PKCS#10 request whose alternative-name and statement extensions match
 * expected encodings. Bad input must come back as a failed status with an empty request and a
 * message.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Evnetra.PKI.Signer.Cryptography.Net;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Utilities.Encoders;
using Xunit;

[Collection("Api")]
public class RequestTests
{
    private const string Enhanced = "Microsoft Enhanced Cryptographic Provider v1.0";
    private const string SmartCard = "Microsoft Base Smart Card Crypto Provider";

    [Fact]
    public void ProviderListKeepsLegacyRsaProvidersOfTheAskedKind()
    {
        var crypto = new NetCrypto();
        // Option 0 over the API lists both providers; each enum option filters down to one of
        // them.
        Assert.Equal(new[] { Enhanced, SmartCard }, Api.Post("getCSPList", new { CSPOption = 0 })["CSPList"].ToObject<string[]>());
        Assert.Equal(new[] { Enhanced }, crypto.GetCsp(NetCrypto.CspOption.SoftwareOnly));
        Assert.Equal(new[] { SmartCard }, crypto.GetCsp(NetCrypto.CspOption.HardwareOnly));
        // The boolean overload with true gives the same list as HardwareOnly.
        Assert.Equal(new[] { SmartCard }, crypto.GetCsp(true));
        Assert.True(crypto.IsHardwareDeviceFromName(SmartCard));
        Assert.False(crypto.IsHardwareDeviceFromName(Enhanced));
    }

    [Theory]
    [InlineData("Perez, Juan", "Perez Juan", "Director")]
    [InlineData("Fernandez de la Torre, Juan Ignacio Maria", "Fernandez de la Torre Juan Ignacio Maria", "Director Nacional de Sistemas de Informacion y Tecnologia")]
    public void CreateRequestGivesASignedRequestWithTheLegalAlternativeName(string name, string commonName, string jobTitle)
    {
        JObject answer = Api.Post("createRequest", new
        {
            provider = SmartCard, dn = "CN=Juan Perez, O=Prueba, C=AR", name, cuit = "20-12345678-9",
            jobTitle, CertificateRequestType = 2, templateName = "Usuario"
        });
        Assert.True((bool)answer["Status"]);
        string pem = (string)answer["Request"];
        Assert.StartsWith("-----BEGIN NEW CERTIFICATE REQUEST-----", pem);
        // The regex strips the BEGIN and END armor lines and all whitespace, leaving only base64
        // to decode.
        var request = new Pkcs10CertificationRequest(Convert.FromBase64String(Regex.Replace(pem, "-----[^-]*-----|\\s", "")));
        Assert.True(request.Verify());
        Assert.Equal("CN=Juan Perez,O=Prueba,C=AR", request.GetCertificationRequestInfo().Subject.ToString());

        // Each entry is a SET holding one SEQUENCE of an attribute OID and a UTF-8 value.
        Asn1Encodable Item(string oid, string value) => new DerSet(new DerSequence(new DerObjectIdentifier(oid), new DerUtf8String(value)));
        // Explicit tag 4 is the directoryName choice of a GeneralName. The entries are built from
        // the posted values: cuit "20-12345678-9" becomes "CUIL 20123456789", and name "Perez,
        // Juan" becomes "Perez Juan" with its comma dropped.
        var legal = new DerSequence(new DerTaggedObject(true, 4, new DerSequence(
            Item("2.5.4.5", "CUIL 20123456789"), Item("2.5.4.3", commonName), Item("2.5.4.12", jobTitle))));
        X509Extensions extensions = request.GetRequestedExtensions();
        Assert.Equal(legal.GetDerEncoded(), extensions.GetExtension(new DerObjectIdentifier(Oid.San)).Value.GetOctets());
        // The statement extension is compared byte for byte with a fixed encoding.
        Assert.Equal(Hex.Decode("30 16 30 14 06 08 2B 06 01 05 05 07 0B 02 30 08 06 06 60 20 01 0A 02 02"),
            extensions.GetExtension(new DerObjectIdentifier(Oid.QcStatement)).Value.GetOctets());
    }

    [Theory]
    [InlineData("Unknown Provider", "CN=Juan Perez", "Usuario")]
    [InlineData("", "Juan Perez", "Usuario")]
    [InlineData("", "CN=Juan Perez", "")]
    public void CreateRequestAnswersTheErrorForABadProviderNameOrTemplate(string provider, string dn, string templateName)
    {
        // The three cases are an unknown provider, a dn without "CN=", and an empty template. Each
        // must give Status false, an empty Request and a non-empty StatusMessage.
        JObject answer = Api.Post("createRequest", new { provider, dn, CertificateRequestType = 0, templateName });
        Assert.False((bool)answer["Status"]);
        Assert.Equal("", (string)answer["Request"]);
        Assert.NotEmpty((string)answer["StatusMessage"]);
    }
}
