namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// A mail exchanger of a domain; lower priorities are preferred.
  /// </summary>
  public class MX : DnsRecord {
    public ushort Priority;
    public string ServerName;
  }
}
