using System;
using System.IO;
using System.Text;

namespace Common
{
    /// <summary>
    /// Displays binary data as hex-dump.
    /// </summary>
    public static class HexDump
    {
        /// <summary>
        /// Converts data to hex-dump.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="rowlength">Display row length.</param>
        /// <returns>Hex-dump.</returns>
        public static string Convert(this byte[] data, int rowlength=0x10)
        {
            return null==data ? string.Empty :
                Convert(data, 0, data.Length, rowlength);
        }

        /// <summary>
        /// Converts array segment to hex-dump.
        /// </summary>
        /// <param name="segment">Data.</param>
        /// <param name="rowlength">Display row length.</param>
        /// <returns>Hex-dump.</returns>
        public static string Convert(ArraySegment<byte> segment, int rowlength=0x10)
        {
            return Convert(segment.Array, segment.Offset, segment.Count, rowlength);
        }

        /// <summary>
        /// Converts an array segment to hex-dump.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="offset">Data offset.</param>
        /// <param name="length">Data length.</param>
        /// <param name="rowlength">Display row length.</param>
        /// <returns>Hex-dump.</returns>
        public static string Convert(byte[] data, int offset, int length, int rowlength=0x10)
        {
            var output = new StringBuilder();
            // Row count rounded up to whole rows, e.g. length 20 and row length 16 gives 32; the
            // value is not used afterwards.
            var maxlength = ((length + rowlength - 1) / rowlength) * rowlength;
            var datamax = offset + length;
            data = data ?? new byte[0];
            // Row positions are absolute indexes into the array; a short last row is padded with
            // spaces so the text column stays aligned.
            for (int row = offset; row < offset + length; row += rowlength)
            {
                for (int col = 0; col < rowlength; col++)
                {
                    var index = row + col;
                    if (index < datamax)
                        output.AppendFormat("{0:X2} ", data[index]);
                    else
                        output.Append("   ");
                }
                for (int col = 0; col < rowlength; col++)
                {
                    var index = row + col;
                    if (index < datamax)
                    {
                        var ch = data[index];
                        // Only printable ASCII from 0x20 to 0x7E is shown; every other byte prints
                        // as '.'.
                        if (0x20 <= ch && ch < 0x7F)
                            output.Append((char)ch);
                        else
                            output.Append('.');
                    }
                    else
                        output.Append(' ');
                }
                output.Append("\n");
            }
            return output.ToString();
        }

        /// <summary>
        /// Converts a stream to hex-dump.
        /// </summary>
        /// <param name="stream">Source stream.</param>
        /// <returns>Hex-dump.</returns>
        public static string Convert(Stream stream)
        {
            MemoryStream ms;
            // Non-seekable stream: copy what is left.
            if (!stream.CanSeek || !stream.CanRead)
            {
                ms=new MemoryStream();
                stream.CopyTo(ms);
            }
            else
            {
                // Remember original position, and recover it.
                var position = stream.Position;
                // A seekable stream is dumped whole from position 0, and its position is then put
                // back.
                stream.Position = 0;
                ms = new MemoryStream();
                stream.CopyTo(ms);
                stream.Position = position;
            }

            return Convert(ms.ToArray());
        }
    }
}
