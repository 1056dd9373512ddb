using Communication.Interfaces.DNS.Abstract;

namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// The address (IPv4) of a host.
  /// </summary>
  public class A : DnsAddressRecord {
  }
}
