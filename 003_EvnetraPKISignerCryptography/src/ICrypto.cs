/*
 * Enrollment contract: build a request in a provider, submit it, install the response, and test
 * whether a provider is hardware.
 */
namespace Evnetra.PKI.Signer.Cryptography
{
    public interface ICrypto
    {
        string CreateRequest(string provider, string distinguishedNameToEncode, string sanRfc822, string name, string cuit, string jobTitle, int idCertificateRequestType, string templateName);
        string SendRequest(string request);
        string InstallCertificate(string response);
        bool IsHardwareDeviceFromName(string name);
    }
}
