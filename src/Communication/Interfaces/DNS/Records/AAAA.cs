using Communication.Interfaces.DNS.Abstract;

namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// The address (IPv6) of a host.
  /// </summary>
  public class AAAA : DnsAddressRecord {
  }
}
