namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// Start of a zone of authority: primary name server, maintainer's mailbox and the zone's
  /// timers in seconds.
  /// </summary>
  public class SOA : DnsRecord {
    public string DomainName;
    public string Maintainer;
    public uint Serial;
    public uint Refresh;
    public uint Retry;
    public uint Expire;
    public uint Minimum;
  }
}
