namespace Communication.Interfaces.DNS {

  /// <summary>
  /// Record types of RFC 1035 and its successors (AAAA: RFC 3596, SRV: RFC 2782).
  /// </summary>
  public enum DnsType : ushort {
    A = 1,
    NS = 2,
    CNAME = 5,
    SOA = 6,
    PTR = 12,
    MX = 15,
    TXT = 16,
    AAAA = 28,
    SRV = 33,
    ANY = 255,
  }
}
