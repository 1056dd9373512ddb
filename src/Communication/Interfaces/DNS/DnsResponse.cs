/*
 * A DNS message whose flags start with only the 0x8000 response bit set.
 */
namespace Communication.Interfaces.DNS {

  public class DnsResponse
    : DnsMessage
  {
    /// <summary>
    /// Truncated is a plain field, kept separate from the IsTruncated flag bit.
    /// </summary>
    public bool Truncated;

    public DnsResponse() {
      Flags = 0x8000;
    }
  }

}
