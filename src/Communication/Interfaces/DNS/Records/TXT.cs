namespace Communication.Interfaces.DNS.Records {

  /// <summary>
  /// Text of a name.
  /// </summary>
  public class TXT : DnsRecord {
    public string Value;
  }
}
