/*
 * Drives certificate enrollment end to end: a request is made through the API, submitted to the
 * configured CA, checked in its answer, then installed through the API and used to sign text.
 * Trust is toggled in the current user's Root store between steps, and each install consumes the
 * pending request. That is why the order of Trust and Install calls inside a test matters. Failed
 * submissions run in a separate application domain whose copied config points at another CA host.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using Evnetra.PKI.Signer.Cryptography.Localization;
using Evnetra.PKI.Signer.Cryptography.Net;
using Evnetra.PKI.Signer.Support;
using Newtonsoft.Json.Linq;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.X509;
using Xunit;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

[Collection("Api")]
public class EnrollmentTests
{
    private static string NewRequest()
    {
        // Only the Request field of the answer is kept; the empty provider and the request type
        // are sent as they stand.
        return (string)Api.Post("createRequest", new
        {
            provider = "", dn = "CN=Juan Perez, O=Prueba, C=AR", eMail = "juan@prueba.test", CertificateRequestType = 1, templateName = "Usuario"
        })["Request"];
    }

    private static string Install(string response)
    {
        // An empty StatusMessage is what the tests treat as a successful install.
        return (string)Api.Post("enrollCertificate", new { CertFullResponse = response })["StatusMessage"];
    }

    /// <summary>
    /// Submits a new request and gives the CA's answer with the issued certificate and the root.
    /// </summary>
#pragma warning disable CS0612 // SendRequest is obsolete, and still a job.
    private static string Submit(out X509Certificate issued, out X509Certificate root)
    {
        string response = new NetCrypto().SendRequest(NewRequest());
#pragma warning restore CS0612
        // The base64 answer is read as a certificate collection. The self-issued certificate
        // (issuer equal to subject) is taken as the root and the one other certificate as the
        // issued one. Single() fails if there is not exactly one of each.
        var chain = new X509CertificateParser().ReadCertificates(Convert.FromBase64String(response));
        root = chain.Single(c => c.IssuerDN.Equivalent(c.SubjectDN));
        issued = chain.Single(c => !c.IssuerDN.Equivalent(c.SubjectDN));
        return response;
    }

    private static void Trust(X509Certificate root, bool trusted)
    {
        var store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
        store.Open(OpenFlags.ReadWrite);
        // Both branches build the certificate from the same encoded root, so a removal targets the
        // same bytes an earlier add put in.
        if (trusted) store.Add(new X509Certificate2(root.GetEncoded()));
        else store.Remove(new X509Certificate2(root.GetEncoded()));
        store.Close();
    }

    [Fact]
    public void CertificateInstallsOnceItsRootIsTrustedAndOnlyOnce()
    {
        string response = Submit(out X509Certificate issued, out X509Certificate root);
        Assert.Equal("CN=Desarrollo-2008-CA", root.SubjectDN.ToString());
        Assert.Equal("CN=Juan Perez,O=Prueba,C=AR", issued.SubjectDN.ToString());
        // With the root out of the store, installing must fail with NoTrustedCa.
        Trust(root, false);
        Assert.Equal(Message.Error.NoTrustedCa, Install(response));
        Trust(root, true);
        Assert.Equal("", Install(response));
        // The first successful install consumed the pending request, so a second install of the
        // same answer and a non-certificate both give NoPendingRequest.
        Assert.Equal(Message.Error.NoPendingRequest, Install(response));
        Assert.Equal(Message.Error.NoPendingRequest, Install("not a certificate"));
    }

    /// <summary>
    /// Runs SendRequest in an application domain whose CAConfig names the host; gives its answer and its log.
    /// </summary>
    private static string SubmitTo(string host, string request, out string log)
    {
        string config = Path.GetTempFileName();
        // The copied config has each "localhost\" replaced by the given host, so the CA setting in
        // the new domain names that host.
        File.WriteAllText(config, File.ReadAllText(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile).Replace(@"localhost\", host + @"\"));
        AppDomain domain = AppDomain.CreateDomain(host, null, new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = config });
        domain.SetData("request", request);
        // DoCallBack runs a static method with no arguments, so the request goes in and the answer
        // and log come out through the domain's SetData and GetData slots.
        domain.DoCallBack(SubmitInThisDomain);
        log = (string)domain.GetData("log");
        return (string)domain.GetData("response");
    }

    private static void SubmitInThisDomain()
    {
        // The log is static per application domain, so this domain initializes its own box to
        // capture what SendRequest writes.
        var box = new System.Windows.Forms.TextBox();
        Log.Initialize(box);
#pragma warning disable CS0612
        AppDomain.CurrentDomain.SetData("response", new NetCrypto().SendRequest((string)AppDomain.CurrentDomain.GetData("request")));
#pragma warning restore CS0612
        AppDomain.CurrentDomain.SetData("log", box.Text);
    }

    [Fact]
    public void FailedSubmissionsGiveNullAndAreLogged()
    {
        // The local CA rejects a malformed request: the answer is null and the log records the
        // denial.
        Assert.Null(SubmitTo("localhost", "not a request", out string log));
        Assert.Contains("] The submission failed: Denied", log);
        // An unreachable host also gives null, and the log records the RPC failure with the host
        // and CA name.
        Assert.Null(SubmitTo("ca.example.test", NewRequest(), out log));
        Assert.Contains(@"] crypto: CCertRequest::Submit: The RPC server is unavailable. ca.example.test\Desarrollo-2008-CA", log);
    }

    [Fact]
    public void SignTextSignsWithTheInstalledCertificate()
    {
        string response = Submit(out X509Certificate issued, out X509Certificate root);
        Trust(root, true);
        Assert.Equal("", Install(response));
        // The serial is sent as uppercase hex and the answer must echo it unchanged.
        string serialNumber = issued.SerialNumber.ToString(16).ToUpperInvariant();

        JObject answer = Api.Post("signText", new { issuer = "Desarrollo-2008-CA", text = "Texto a firmar", certSerialNumber = serialNumber });
        Assert.Equal("", (string)answer["ErrorMsg"]);
        Assert.Equal(serialNumber, (string)answer["CertSerialNumber"]);
        // The signature carries its content: the signed bytes must decode back to the same UTF-8
        // text and verify with the issued certificate.
        var signed = new CmsSignedData(Convert.FromBase64String((string)answer["TextSigned"]));
        var content = new MemoryStream();
        signed.SignedContent.Write(content);
        Assert.Equal("Texto a firmar", System.Text.Encoding.UTF8.GetString(content.ToArray()));
        Assert.True(signed.GetSignerInfos().GetSigners().Single().Verify(issued));

        // A POST with an empty body gives the no-data error message rather than a failure status.
        answer = JObject.Parse(Api.Send(HttpMethod.Post, "signText").Content.ReadAsStringAsync().Result);
        Assert.Equal("No hay datos para firmar", (string)answer["ErrorMsg"]);
    }
}
