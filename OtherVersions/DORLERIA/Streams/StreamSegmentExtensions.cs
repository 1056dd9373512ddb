/*
 * Renders locator and segment lists as multi-line text for diagnostics, one line per entry. Each
 * line shows hexadecimal file, content and stream ranges as a start and an end (start plus
 * length). It also shows a three-character flag: the first letter of the segment format, "z" when
 * compression is not None, and "p" when protection is set. The LocatorData overload writes a
 * header line and then reuses the SegmentData overload for its segments.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DORLERIA.Streams.Segments;
using DORLERIA.Streams.Data;
using Common;
using Common.Segmentation;

namespace DORLERIA.Streams
{
    internal static class StreamSegmentExtensions
    {
        /// <summary>
        /// Formats live read instructions. An entry without content is shown with a NullSegment, so
        /// the same columns still print.
        /// </summary>
        public static string ToDebugString(this IEnumerable<ReadInstruction<StreamSegment>> arguments)
        {
            var text = new StringBuilder();

            foreach (var ri in arguments)
            {
                var content = ri.Content ?? new NullSegment();
                var prefix = $"{content?.Format}".Substring(0,1)
                                        +  (CompressionMethod.None != content.Compression?"z":" ")
                                        +((content?.Protection!=null)?"p":" ");
                
                text.Append($" ");
                // With FileOffset 0x100 and Length 0x20 this prints " 000100 000120", an
                // end-exclusive file range.
                text.AppendFormat($" {ri.FileOffset:X6} {ri.FileOffset+ri.Length:X6}");
                text.AppendFormat($" {prefix}");
                // The content start adds the instruction's offset into the segment to the
                // segment's own content offset.
                text.AppendFormat($" ({ri.ContentOffset+content.ContentOffset:X5} {content.ContentLength:X5})");
                text.AppendFormat($" ({content.StreamOffset:X5} {content.StreamOffset+content.StreamLength:X5})");
                text.AppendFormat(" {0}", content);
                text.AppendLine();
            }

            return text.ToString();
        }

        public static string ToDebugString(this LocatorData ldata)
        {
            var text = new StringBuilder();

            // A missing content key prints as an empty field. The length appears both in decimal
            // and as six hex digits.
            text.AppendFormat("LocatorData: {0} {1} (0x{2})",
                                ldata.ContentKey==null? null : DigestFormatter.To20String(ldata.ContentKey),
                                ldata.ContentLength,
                                ldata.ContentLength.ToString("X6"));
            text.AppendLine();
            text.Append(ldata.Segments.ToDebugString());
            return text.ToString();
        }

        public static string ToDebugString(this IEnumerable<SegmentData> segments)
        {
            var text = new StringBuilder();

            foreach (var seg in segments)
            {
                var prefix = $"{seg.Format}".Substring(0, 1) 
                            + (CompressionMethod.None != seg.Compression ? "z" : " ")
                            + (ProtectionMethod.None != seg.Protection ? "p" : " ");

                // Content ranges use four hex digits and stream ranges five; larger values just
                // print wider.
                text.AppendFormat($"  "
                                + $"{seg.FileOffset:X6}..{seg.FileOffset+seg.FileLength:X6} "
                                + $"{prefix} "
                                + $"{seg.ContentOffset:X4}..{seg.ContentOffset+seg.ContentLength:X4} "
                                + $"{DigestFormatter.To20String(seg.StreamKey)} "
                                + $"{seg.StreamOffset:X5}..{seg.StreamOffset+seg.StreamLength:X5}");
                text.AppendLine();
            }

            return text.ToString();
        }
    }
}
