using Communication.Interfaces.DNS.Abstract;

namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// The canonical name of an alias.
  /// </summary>
  public class CNAME : DnsNameRecord {
  }
}
