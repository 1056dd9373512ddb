using System.Collections.Generic;
using Communication.Client.DNS;

namespace Communication.Interfaces {

  /// <summary>
  /// Resolves host addresses, mail exchangers and service locations of the domain name system.
  /// </summary>
  [Common.ObjectFactory]
  public interface IDnsResolver {
    IEnumerable<object> GetHostAddresses( string hostname );

    IEnumerable<string> GetMailExchangerNames( string dnsdomain );

    IEnumerable<DnsServiceRecord> GetServiceRecords( string domain, string servicename, string protocol );
  }
}
