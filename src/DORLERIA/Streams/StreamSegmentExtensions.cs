/*
 * Formats segment layouts as hexadecimal debug text, one line per entry. It handles read
 * instructions from a segment map, a LocatorData header, and lists of flattened SegmentData. Each
 * line shows the file range, a three-character flag column, and the content and stream ranges.
 */
namespace DORLERIA.Streams
{
  using DORLERIA.Streams.Data;
  using DORLERIA.Streams.Segments;
  using Common;
  using Common.Segmentation;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;

  internal static class StreamSegmentExtensions
  {
    public static string ToDebugString(this IEnumerable<ReadInstruction<StreamSegment>> arguments)
    {
      var retval = new StringBuilder();

      foreach (var ri in arguments)
      {
        // A gap with no content is printed with NullSegment defaults; creating that segment also
        // uses up a StreamSegment ID.
        var segment = ri.Content ?? new NullSegment();

        // Flag column: the first letter of the format name, then z if compressed and p if
        // protected, blank otherwise.
        var text =

          segment.Format.ToString().Substring(0, 1)

          + ((segment.Compression != CompressionMethod.None) ? "z" : " ")
          + ((segment.Protection != null) ? "p" : " ");

        retval.Append(" ");

        // Start and end in six hex digits: offset 0x100 with length 0x40 prints 000100 000140.
        retval.AppendFormat(" {0:X6} {1:X6}", ri.FileOffset, (ri.FileOffset + ri.Length));

        retval.AppendFormat(" {0}", text);

        // The content offset includes the instruction's offset into the segment, the same sum that
        // SegmentData stores.
        retval.AppendFormat(" ({0:X5} {1:X5})", ri.ContentOffset + segment.ContentOffset, segment.ContentLength);

        retval.AppendFormat(" ({0:X5} {1:X5})", segment.StreamOffset, segment.StreamOffset + segment.StreamLength);

        retval.AppendFormat(" {0}", segment);

        retval.AppendLine();
      }

      return retval.ToString();
    }

    public static string ToDebugString(this LocatorData ldata)
    {
      var retval = new StringBuilder();

      retval.AppendFormat("LocatorData: {0} {1} (0x{2})", ldata.ContentKey?.To20String(), ldata.ContentLength, ldata.ContentLength.ToString("X6"));

      retval.AppendLine();

      // Binds to the SegmentData overload, which lists the segments below the header.
      retval.Append(ToDebugString(ldata.Segments));

      return retval.ToString();
    }

    public static string ToDebugString(this IEnumerable<SegmentData> segments)
    {
      var retval = new StringBuilder();

      foreach (var item in segments)
      {
        string temp =

          item.Format.ToString().Substring(0, 1)

          + ((CompressionMethod.None != item.Compression) ? "z" : " ")
          + ((ProtectionMethod.None != item.Protection) ? "p" : " ");

        retval.AppendFormat(

          "  "
          + item.FileOffset.ToString("X6") + ".." + (item.FileOffset + item.FileLength).ToString("X6") + " "
          + temp + " "
          + item.ContentOffset.ToString("X4") + ".." + (item.ContentOffset + item.ContentLength).ToString("X4") + " "
          + item.StreamKey.To20String() + " "
          + item.StreamOffset.ToString("X5") + ".." + (item.StreamOffset + item.StreamLength).ToString("X5"));

        retval.AppendLine();
      }

      return retval.ToString();
    }
  }
}
