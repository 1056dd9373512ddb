namespace Communication.Client.DNS
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.NetworkInformation;
  using System.Net.Sockets;

  /// <summary>Provides a platform DNS driver.</summary>
  /// <remarks>Most platforms provide their own DNS client stack, which must be queried when setting up a resolver.</remarks>
  public static class DnsPlatformConfiguration
  {
    /// <summary>Read and return all actively configured dns servers on the system.</summary>
    public static IEnumerable<IPAddress> DiscoverDnsServerAddresses()
    {
      // Only interfaces that are up, have nonzero speed and are neither loopback nor tunnel are
      // read, and only IPv4 server addresses are kept.
      List<IPAddress> list = new List<IPAddress>();

      foreach (NetworkInterface iface in NetworkInterface.GetAllNetworkInterfaces())
      {
        if (iface.OperationalStatus == OperationalStatus.Up && 0 < iface.Speed)
        {
          if (iface.NetworkInterfaceType != NetworkInterfaceType.Loopback)
          {
            if (iface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
            {
              list.AddRange(iface.GetIPProperties().DnsAddresses.Where(a => a.AddressFamily == AddressFamily.InterNetwork));
            }
          }
        }
      }

      // Duplicates across interfaces are not removed.
      return list;
    }
  }
}
