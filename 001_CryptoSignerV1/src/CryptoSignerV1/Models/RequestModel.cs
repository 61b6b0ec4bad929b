/*
 * Data carriers for the certificate request and install actions, bound from the JSON request body
 * by Web API and written back by Json.NET.
 */
namespace CryptoSignerV1.Models
{
    public class RequestModel
    {
        public string provider { get; set; }

        public string dn { get; set; }

        public string eMail { get; set; }

        //Nombre y Apellido
        public string name { get; set; }

        //Cuil
        public string cuit { get; set; }

        public string jobTitle { get; set; }

        /// <summary>
        /// Passed to NetCrypto.CreateRequest as a plain int, with no range check here.
        /// </summary>
        public int CertificateRequestType { get; set; }

        public string templateName { get; set; }
    }

    /// <summary>
    /// A single field holds either the installed certificate's serial or an error message.
    /// </summary>
    public class EnrollResponse
    {
        public string StatusMessage { get; set; }

        public EnrollResponse(string statusMessage)
        {
            StatusMessage = statusMessage;
        }

    }

    /// <summary>
    /// The controller sets Status from whether a request string was produced; StatusMessage is
    /// empty or an exception message.
    /// </summary>
    public class RequestResponse
    {
        public string Request { get; set; }

        public bool Status { get; set; }

        public string StatusMessage { get; set; }

        public RequestResponse(string request, bool status, string statusMessage)
        {
            Request = request;
            Status = status;
            StatusMessage = statusMessage;
        }

    }

    public class EnrollModel
    {
        public string CertFullResponse { get; set; }
    }
}
