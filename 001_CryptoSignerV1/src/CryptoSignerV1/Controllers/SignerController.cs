/*
 * Exposes signing, CSP listing and certificate request and install operations as actions reached
 * through the api/{controller}/{action} route set up in Startup. Each action creates its own
 * signer or NetCrypto object, so nothing is shared between calls. Each one serializes a small
 * model with Json.NET into a UTF-8 JSON body. createRequest and enrollCertificate turn exceptions
 * into a message inside that body, and no action sets a status code, so replies keep the default
 * 200.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Web.Http;
using Newtonsoft.Json;
using Evnetra.PKI.Signer.Cryptography.Net;
using CryptoSignerV1.Models;
using Encoding = System.Text.Encoding;

namespace CryptoSignerV1.Controllers
{
    public class SignerController : ApiController
    {
        public string result;

        /// <summary>
        /// Returns the signature of text, or an empty signature with an error message when no body
        /// could be bound.
        /// </summary>
        public HttpResponseMessage signText([FromBody]SignerModel signerData)
        {
            SignerResponse resp;

            if (signerData != null)
            {
                var signer = new CryptoActiveX.Signer();
                signer.Issuer = signerData.issuer;
                signer.CertSerialNumber = signerData.certSerialNumber;

                // Arguments are evaluated left to right, so CertSerialNumber is read after
                // SignText runs and reflects the signer's state after signing.
                resp = new SignerResponse(signer.SignText(signerData.text), signer.CertSerialNumber, "");
            }
            else
            {
                resp = new SignerResponse("", "", "No hay datos para firmar");
            }
            var jsonResponse = JsonConvert.SerializeObject(resp);
            var response = new HttpResponseMessage()
            {
                Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json"),
            };

            return response;
        }
        
        /// <summary>
        /// Plain-text liveness check; with no verb attribute and no verb prefix in its name, Web
        /// API's naming convention exposes it to POST only.
        /// </summary>
        public HttpResponseMessage test()
        {
            var response = new HttpResponseMessage()
            {
                Content = new StringContent("OK", Encoding.UTF8, "application/text"),
            };
            return response;
        }

        /// <summary>
        /// Without this attribute, the get prefix would make Web API map the action to GET, while
        /// its input comes from the request body.
        /// </summary>
        [HttpPost]
        public HttpResponseMessage getCSPList([FromBody]CSPListModel cspData)
        {
            var netCrypto = new NetCrypto();

            var cspResp = new CSPListResponse(netCrypto.GetCsp(cspData.CSPOption));

            var jsonResponse = JsonConvert.SerializeObject(cspResp);

            var response = new HttpResponseMessage()
            {
                Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json"),
            };

            return response;
        }
        
        public HttpResponseMessage createRequest([FromBody]RequestModel requestData)
        {
            var netCrypto = new NetCrypto();
            string request;
            RequestResponse newResponse = null;
            string jsonResponse;

            try
            {
                request = netCrypto.CreateRequest(requestData.provider, requestData.dn,
                requestData.eMail, requestData.name, requestData.cuit, requestData.jobTitle,
                requestData.CertificateRequestType, requestData.templateName);
                // Status is true only when CreateRequest returned a non-null string, so a null
                // result is reported as a failure with an empty message.
                newResponse = new RequestResponse(request, request != null, "");
            }
            catch (Exception e)
            {
                newResponse = new RequestResponse("", false, e.Message);
            }

            jsonResponse = JsonConvert.SerializeObject(newResponse);

            var response = new HttpResponseMessage()
            {
                Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json"),
            };

            return response;
        }
        public HttpResponseMessage enrollCertificate([FromBody]EnrollModel requestData)
        {
            var netCrypto = new NetCrypto();
            string serial;
            EnrollResponse newResponse = null;
            string jsonResponse;

            try
            {
                // StatusMessage carries the serial returned by InstallCertificate on success, or
                // the exception message if installation throws.
                serial = netCrypto.InstallCertificate(requestData.CertFullResponse);
                newResponse = new EnrollResponse(serial);
            }
            catch (Exception e)
            {
                newResponse = new EnrollResponse(e.Message);
            }

            jsonResponse = JsonConvert.SerializeObject(newResponse);

            var response = new HttpResponseMessage()
            {
                Content = new StringContent(jsonResponse, Encoding.UTF8, "application/json"),
            };

            return response;
        }
    }
}
