/*
 * Renders DNS messages as text for logs. ToDebugString writes a header line with the transaction
 * ID and flags in hex, then the questions and the three record sections, leaving out any section
 * that is empty. Each record line shows the name, type, class and TTL in padded columns, followed
 * by content specific to the record type. ToShortString gives one line with the message type and
 * the first question.
 */
using System.Linq;
using System.Text;
using Common;
using Communication.Interfaces.DNS.Abstract;
using Communication.Interfaces.DNS.Query;
using Communication.Interfaces.DNS.Records;

namespace Communication.Interfaces.DNS {
  
  public static class DnsMessageFormatter {
    
    public static string ToDebugString(this DnsMessage message ) {
      var buffer = new StringBuilder();
      buffer.AppendLine("DNS transaction " + message.TransactionID.ToString("X4")+" message [" + message.GetType().Name + "] flags " + message.Flags.ToString("X4"));
      if (message.Questions.Any()) {
        buffer.AppendLine(" Questions");
        foreach (Question q in message.Questions) {
          // Columns are left-aligned and padded to 30, 7 and 7 characters; longer values push the
          // later columns to the right.
          buffer.AppendFormat("  {0,-30} {1,-7} {2,-7}", q.Name, q.Type, q.Class);
          buffer.AppendLine();
        }
      }
      PrintAnswers(buffer, "Answers", message.Answers);
      PrintAnswers(buffer, "Authority", message.Authority);
      PrintAnswers(buffer, "Additional", message.Additional);
      return buffer.ToString();
    }

    public static string ToShortString( this DnsMessage message ) {
      // A message with no questions still formats, using a placeholder question of type A.
      Question q = message.Questions.FirstOrDefault() ?? new Question("?missing", DnsType.A, DnsClass.INET);
      return string.Format("{0,-12} {1} {2}", message.GetType().Name, q.Type, q.Name);
    }

    private static void PrintAnswers( StringBuilder buffer, string v, System.Collections.Generic.IEnumerable<DnsRecord> answers ) {
      if (answers.Any()) {
        buffer.AppendLine(" " + v);
        foreach (DnsRecord record in answers) {
          buffer.AppendFormat("  {0,-30} {1,-7} {2,-7} {3}", record.Name, record.Type, record.Class, record.TTL);
          buffer.Append(" ");
          // The type tests run in order and the first match wins, so a record that matches several
          // branches prints only the content of the first.
          if (record is MX mx) {
            buffer.Append(mx.Priority + " " + mx.ServerName);
          } else if (record is DnsAddressRecord address) {
            buffer.Append(address.Address.ToString());
          } else if (record is DnsNameRecord name) {
            buffer.Append(name.AliasName ?? "(missing name)");
          } else if (record is TXT txt) {
            buffer.Append(txt.Value ?? "(missing value)");
          } else if (record is SOA soa) {
            buffer.Append(new object[] { soa.DomainName, soa.Maintainer, soa.Serial, soa.Refresh, soa.Retry, soa.Expire }.ToSeparatorList(" "));
          } else if (record.ContentBytes != null) {
            buffer.Append( HexEncoding.GetString( record.ContentBytes ) );
          }
          buffer.AppendLine();
        }
      }
    }
  }

}
