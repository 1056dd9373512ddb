namespace Communication.Interfaces.DNS {

  /// <summary>
  /// Record classes of RFC 1035; INET is the internet.
  /// </summary>
  public enum DnsClass : ushort {
    INET = 1,
    CHAOS = 3,
    HESIOD = 4,
    ANY = 255,
  }
}
