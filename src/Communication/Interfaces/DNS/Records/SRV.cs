namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// Location of a service (RFC 2782): target host and port, with priority and weight.
  /// </summary>
  public class SRV : DnsRecord {
    public ushort Priority;
    public ushort Weight;
    public ushort Port;
    public string Target;
  }
}
