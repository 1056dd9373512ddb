/*
 * Builds short debug text for DNS records: the record's type name, followed by the address, mail
 * server name or alias for the four record types that carry one. The sequence overload puts each
 * record on its own line.
 */
using System.Collections.Generic;
using System.Text;
using Communication.Interfaces.DNS;
using Communication.Interfaces.DNS.Records;

namespace Communication.Client.DNS.Diagnostics {
  public static class DnsRecordDebugFormatter {

    public static string ToDebugString( this IEnumerable<DnsRecord> records ) {
      var buffer = new StringBuilder();
      foreach (var record in records) {
        // A newline goes before every record except the first, so there is no trailing newline,
        // and an empty sequence yields an empty string.
        if (0 < buffer.Length)
          buffer.Append("\n");
        Emit(buffer, record);
      }
      return buffer.ToString();
    }

    public static string ToDebugString( DnsRecord record ) {
      var buffer = new StringBuilder();
      Emit(buffer, record);
      return buffer.ToString();
    }

    private static void Emit( StringBuilder buffer, DnsRecord record ) {
      buffer.Append(record.GetType().Name);
      if (record is A a)
        buffer.Append(" " + a.Address?.ToString());
      else if (record is AAAA aaaa)
        buffer.Append(" " + aaaa.Address?.ToString());
      else if (record is MX mx)
        buffer.Append(" " + mx.ServerName);
      else if (record is CNAME cname)
        buffer.Append(" " + cname.AliasName);
    }
  }

}
