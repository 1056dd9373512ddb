namespace Communication.Interfaces.DNS.Abstract {

  /// <summary>
  /// A record that carries a domain name.
  /// </summary>
  public abstract class DnsNameRecord : DnsRecord {
    public string AliasName;
  }
}
