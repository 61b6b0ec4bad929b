/*
 * Request and response shapes for the CSP listing action: the body supplies a NetCrypto.CspOption
 * and the reply wraps the returned string list.
 */
using Evnetra.PKI.Signer.Cryptography.Net;

namespace CryptoSignerV1.Models
{
    public class CSPListModel
    {
        public NetCrypto.CspOption CSPOption { get;set;}
    }

    public class CSPListResponse
    {
        public System.Collections.Generic.IList<string> CSPList { get; set; }

        public CSPListResponse(System.Collections.Generic.IList<string> cspList)
        {
            CSPList = cspList;
        }
    }
}
