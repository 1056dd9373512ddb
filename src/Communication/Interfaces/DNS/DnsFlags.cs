namespace Communication.Interfaces.DNS {

  /// <summary>
  /// Bits of a message's flags word (RFC 1035, section 4.1.1).
  /// </summary>
  public static class DnsFlags {
    /// <summary>Recursion desired.</summary>
    public const ushort RD = 0x0100;
  }
}
