/*
 * Splits DNS names into lowercase labels and encodes them in wire form as length-prefixed labels
 * ending in a zero byte.
 */
using System.IO;
using System.Linq;
using System.Text;

namespace Communication.Interfaces.DNS {

  public class DnsNameParser
    : IDnsNameParser
  {

    public string[] Parse( string argument ) {
      // Empty labels are dropped, so "Example.COM." and "example..com" both give [example, com].
      return argument.Split( new[] { '.' }, System.StringSplitOptions.RemoveEmptyEntries)
        .Select(u => u.ToLower()).ToArray();
    }

    public byte[] EncodeName( string argument ) {
      using (var stream = new MemoryStream()) {
        using (var writer = new BinaryWriter(stream)) {
          foreach (var label in Parse(argument)) {
            writer.Write((byte)label.Length);
            writer.Write(ASCIIEncoding.ASCII.GetBytes(label));
          }
          // The zero byte ends the name, and it is the only byte written for an empty name.
          writer.Write((byte)0);
          return stream.ToArray();
        }
      }
    }

  }
}
