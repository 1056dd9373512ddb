/*
 * Models a DNS message: the header counts and flags, plus question and record sections that start
 * empty rather than null. The read-only properties decode fields packed into Flags.
 */
using System.Collections.Generic;
using Common;
using Communication.Interfaces.DNS.Query;

namespace Communication.Interfaces.DNS {

  [HtmlConverterBinding("DnsMessageToHtmlConverter")]
  public class DnsMessage
  {
    public ushort TransactionID;
    public ushort Flags;
    public ushort QuestionCount;
    public ushort AnswerCount;
    public ushort AuthorityCount;
    public ushort AdditionalCount;
    public IEnumerable<Question> Questions;
    public IEnumerable<DnsRecord> Answers;
    public IEnumerable<DnsRecord> Authority;
    public IEnumerable<DnsRecord> Additional;

    /// <summary>
    /// Example: Flags 0x8180 decodes to operation 0, because (0x8180 &gt;&gt; 11) &amp; 0x0F is 0.
    /// The code is also 0, and RecurseDesired (bit 0x100) and RecurseAvailable (bit 0x80) are both
    /// true.
    /// </summary>
    public OperationCode Operation => (OperationCode)((Flags >> 0x0b) & 0x0f);
    public ResponseCode Code => (ResponseCode)(Flags & 15);
    public bool RecurseDesired=> 0 != (Flags & 256);
    public bool RecurseAvailable => 0 != (Flags & 128);
    public bool IsTruncated => 0 != (Flags & 512);

    public DnsMessage( ) {
      // The count fields are not derived from these sections, and they stay at zero until they are
      // assigned.
      Questions = new Question[0]; /* but not null */
      Answers = new DnsRecord[0];
      Authority = new DnsRecord[0];
      Additional = new DnsRecord[0];
    }
  }
}
