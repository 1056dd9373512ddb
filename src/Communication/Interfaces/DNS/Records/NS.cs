using Communication.Interfaces.DNS.Abstract;

namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// The authoritative name server of a domain.
  /// </summary>
  public class NS : DnsNameRecord {
  }
}
