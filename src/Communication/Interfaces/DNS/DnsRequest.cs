/*
 * A DNS request with one question; the recursion-desired flag is set only when it is asked for.
 */
using Communication.Interfaces.DNS.Query;

namespace Communication.Interfaces.DNS {
  public class DnsRequest
    : DnsMessage
  {
    public DnsRequest() {

    }
    public DnsRequest( string name, DnsType type = DnsType.A, DnsClass cls=DnsClass.INET, bool recurse = false ) {
      // 256 is the 0x0100 bit that DnsMessage.RecurseDesired reads back.
      this.Flags = (ushort)(recurse ? 256 : 0);
      this.Questions = new Question[] { new Question(name, type, cls) };
    }
  }

}
