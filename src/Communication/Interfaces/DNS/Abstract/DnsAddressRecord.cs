using System.Net;

namespace Communication.Interfaces.DNS.Abstract {

  /// <summary>
  /// A record that carries an address.
  /// </summary>
  public abstract class DnsAddressRecord : DnsRecord {
    public IPAddress Address;
  }
}
