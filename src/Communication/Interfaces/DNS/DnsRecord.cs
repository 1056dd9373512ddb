/*
 * Base for DNS resource records: shared name, type, class and TTL fields plus raw content bytes,
 * with the class defaulting to INET.
 */
using System;

namespace Communication.Interfaces.DNS {

  public abstract class DnsRecord {
    public string Name;
    public DnsType Type;
    public DnsClass Class;
    public uint TTL;
    public byte[] ContentBytes;

    /// <summary>
    /// -1 means no content bytes are set, which keeps that case apart from an empty array of length
    /// 0.
    /// </summary>
    public int ContentLength => ContentBytes?.Length ?? -1;

    public DnsRecord() {
      this.Class = DnsClass.INET;
    }

    public override string ToString() => GetType().Name;
  }
}
