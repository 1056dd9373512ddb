using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;
using Communication.Interfaces.DNS.Abstract;
using Communication.Interfaces.DNS.Query;
using Communication.Interfaces.DNS.Records;

namespace Communication.Interfaces.DNS.Serialization {

  /// <summary>
  /// Encodes and decodes DNS messages in the wire format of RFC 1035, section 4: header,
  /// questions, then answer, authority and additional records. Decoded names follow compression
  /// pointers.
  /// </summary>
  public class DnsSerializer {

    public byte[] SerializeMessage( DnsMessage message ) {
      var questions = new List<Question>(message.Questions);
      var answers = new List<DnsRecord>(message.Answers);
      var authority = new List<DnsRecord>(message.Authority);
      var additional = new List<DnsRecord>(message.Additional);

      using (var stream = new MemoryStream())
      using (var writer = new DnsWriter(stream)) {
        writer.WriteBe16(message.TransactionID);
        writer.WriteBe16(message.Flags);
        writer.WriteBe16((ushort)questions.Count);
        writer.WriteBe16((ushort)answers.Count);
        writer.WriteBe16((ushort)authority.Count);
        writer.WriteBe16((ushort)additional.Count);

        foreach (var q in questions) {
          writer.WriteName(q.Name);
          writer.WriteType(q.Type);
          writer.WriteClass(q.Class);
        }

        // Records are written with the content bytes they carry.
        foreach (var r in answers.Concat(authority).Concat(additional)) {
          writer.WriteName(r.Name);
          writer.WriteType(r.Type);
          writer.WriteClass(r.Class);
          writer.WriteBe32(r.TTL);
          var content = r.ContentBytes ?? new byte[0];
          writer.WriteBe16((ushort)content.Length);
          writer.Write(content);
        }

        writer.Flush();
        return stream.ToArray();
      }
    }

    /// <summary>
    /// A message with the response bit set becomes a DnsResponse, else a DnsRequest.
    /// </summary>
    public DnsMessage DeserializeMessage( byte[] data ) {
      var reader = new DnsReader(data);

      var id = reader.ReadBe16();
      var flags = reader.ReadBe16();
      DnsMessage message = (0 != (flags & 0x8000)) ? new DnsResponse() : new DnsRequest();
      message.TransactionID = id;
      message.Flags = flags;
      message.QuestionCount = reader.ReadBe16();
      message.AnswerCount = reader.ReadBe16();
      message.AuthorityCount = reader.ReadBe16();
      message.AdditionalCount = reader.ReadBe16();

      var questions = new List<Question>();
      for (int i = 0; i < message.QuestionCount; i++) {
        var name = reader.ReadName();
        var type = reader.ReadDnsType();
        var cls = (DnsClass)reader.ReadBe16();
        questions.Add(new Question(name, type, cls));
      }
      message.Questions = questions;
      message.Answers = ReadRecords(reader, message.AnswerCount);
      message.Authority = ReadRecords(reader, message.AuthorityCount);
      message.Additional = ReadRecords(reader, message.AdditionalCount);

      if (message is DnsResponse response) {
        response.Truncated = message.IsTruncated;
      }
      return message;
    }

    private static List<DnsRecord> ReadRecords( DnsReader reader, int count ) {
      var result = new List<DnsRecord>();
      for (int i = 0; i < count; i++) {
        var name = reader.ReadName();
        var type = reader.ReadDnsType();
        var cls = (DnsClass)reader.ReadBe16();
        var ttl = reader.ReadBe32();
        var length = reader.ReadBe16();
        var offset = reader.BaseStream.Position;
        var content = reader.ReadBytes(length);

        var record = ReadContent(new DnsReader(reader, offset, content), type, content);
        record.Name = name;
        record.Type = type;
        record.Class = cls;
        record.TTL = ttl;
        record.ContentBytes = content;
        result.Add(record);
      }
      return result;
    }

    private static DnsRecord ReadContent( DnsReader content, DnsType type, byte[] bytes ) {
      switch (type) {
        case DnsType.A: return new A { Address = new IPAddress(bytes) };
        case DnsType.AAAA: return new AAAA { Address = new IPAddress(bytes) };
        case DnsType.CNAME: return new CNAME { AliasName = content.ReadName() };
        case DnsType.NS: return new NS { AliasName = content.ReadName() };
        case DnsType.MX: return new MX { Priority = content.ReadBe16(), ServerName = content.ReadName() };
        case DnsType.TXT: return new TXT { Value = content.ReadTextData() };
        case DnsType.SRV: return new SRV { Priority = content.ReadBe16(), Weight = content.ReadBe16(), Port = content.ReadBe16(), Target = content.ReadName() };
        case DnsType.SOA: return new SOA {
          DomainName = content.ReadName(), Maintainer = content.ReadName(),
          Serial = content.ReadBe32(), Refresh = content.ReadBe32(), Retry = content.ReadBe32(),
          Expire = content.ReadBe32(), Minimum = content.ReadBe32() };
        default: return new OtherRecord();
      }
    }

    /// <summary>
    /// A record of a type not decoded here; its content stays in ContentBytes.
    /// </summary>
    private class OtherRecord : DnsRecord { }
  }
}
