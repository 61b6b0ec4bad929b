/*
 * Describes this machine as its non-loopback addresses, separated by "; ", followed by its host
 * name in parentheses.
 */
using System.Text;
using System.Net;

namespace Evnetra.PKI.Signer.Support
{
  public class Network
  {
    public static string GetIP()
    {
      string ip = "0.0.0.0";

      StringBuilder ips = new StringBuilder();

      string host = Dns.GetHostName();
      IPAddress[] addresses = Dns.GetHostAddresses(host);

      foreach (IPAddress address in addresses)
        {
          if (!IPAddress.IsLoopback(address))
            {
           
              // The separator goes only between entries, so there is none at the start or the end.
              if (ips.Length > 0)
                ips.Append("; ");

              ips.Append(address.ToString());

            }
        }

      if (ips.Length > 0)
        ip = ips.ToString();

      return string.Format("{0} ({1})", ip, host);


    }
    
  }
}
