using System.Net;

namespace EasySense_Software
{
    /// <summary>
    /// The addresses that sharing uses (SSLocalLoggerRedirect, DialogAvailableDevices), from
    /// AppConfig.txt. ShareLocalAddress: this computer's IPv4 address(es) to bind, comma separated;
    /// without it, every address of this host. ShareDiscoveryAddress: where the discovery
    /// request goes, comma separated; without it, the broadcast address.
    /// </summary>
    static public class SSAddresses
    {
        static public IPAddress[] Local()
        {
            IPAddress[] aip = Parse(JalreNex.ApplicationConfigStrings.Get("ShareLocalAddress"));
            return aip ?? Dns.GetHostAddresses("");
        }

        static public IPAddress[] Discovery()
        {
            IPAddress[] aip = Parse(JalreNex.ApplicationConfigStrings.Get("ShareDiscoveryAddress"));
            return aip ?? new IPAddress[] { IPAddress.Broadcast };
        }

        static IPAddress[] Parse(string str)
        {
            if (string.IsNullOrEmpty(str))
                return null;
            string[] astr = str.Split(',');
            IPAddress[] aip = new IPAddress[astr.Length];
            for (int i = 0; i < astr.Length; i++)
                aip[i] = IPAddress.Parse(astr[i].Trim());
            return aip;
        }
    }
}
