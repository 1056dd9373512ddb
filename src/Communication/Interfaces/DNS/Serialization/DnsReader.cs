/*
 * Reads DNS wire data from a byte array: big-endian integers and compressed names. A nested reader
 * works over a content array placed at Offset inside an outer reader's data. OriginalData resolves
 * through Outer to the outermost buffer, so compression pointers, which are offsets into the whole
 * message, can be followed from any level. ReadName() decodes through that buffer, then SkipName
 * moves the local stream past only the bytes stored in place. Trace output appears only when
 * Verbose is set.
 */
using System;
using System.IO;
using System.Linq;
using Common;

namespace Communication.Interfaces.DNS.Serialization {

  public class DnsReader
    : BinaryReader
  {
    private readonly byte[] _data;
    private readonly System.Collections.Generic.SortedList<long, string> _names;

    protected byte[] Buffer => _data;
    /// <summary>
    /// Position of this reader's first byte within OriginalData; it is 0 for a top-level reader.
    /// </summary>
    protected long Offset { get; }
    protected DnsReader Outer { get; }
    public byte[] OriginalData => Outer?.OriginalData ?? _data;

    public DnsReader( byte[] data)
      : base( new MemoryStream( data ) )
    {
      this._data = data;
      _names = new System.Collections.Generic.SortedList<long, string>();
      Trace("parsing offset 0x" + Offset.ToString("X2") + ":", HexDump.Convert(data, 16));
    }

    public DnsReader(DnsReader outer, long offset, byte[] content) 
      :this(content)
    {
      Outer = (outer ?? throw new ArgumentNullException());
      Offset = (offset);
    }

    public bool Verbose { get; set; }

    public override string ToString() => this.GetType().Name + "("+this.GetHashCode()+")";

    private void Trace(string message, object data = null) {
      if (Verbose) {
        Log.CreateDebug()
          .WithHeader("[{0,-30}] {1}", this, message)
          .WithData(data)
          .Submit();
      }
    }
    public DnsType ReadDnsType() => (DnsType)ReadBe16();

    /// <summary>
    /// Read a Big-Endian unsigned integer.
    /// </summary>
    public ushort ReadBe16() {
      // Reads two bytes as a signed short and swaps them to host order. The ushort cast keeps the
      // bits, so the bytes FF FF give 65535.
      var value = (ushort)System.Net.IPAddress.NetworkToHostOrder(ReadInt16());
      return value;
    }

    /// <summary>
    /// Read a Big-Endian long unsigned integer.
    /// </summary>
    public uint ReadBe32() {
      var value = (uint)System.Net.IPAddress.NetworkToHostOrder( ReadInt32() );
      return value;
    }

    /// <summary>
    /// Read a name at a given offset in the original data.
    /// Check for compression pointers.  
    /// </summary>
    public string ReadName(long offset) {
      int octet;
      int s;
      int pointer = 0;
      // s is 0 when a length or terminator byte is expected, positive while label characters
      // remain, and -1 when the low byte of a pointer comes next.
      int jumps = 0;
      long jumpOrigin = offset;
      var targets = new System.Collections.Generic.HashSet<int>();

      s = 0;
      System.Text.StringBuilder buffer = new System.Text.StringBuilder();
      while (true) {
        octet = OriginalData[offset++];
        Trace("  offset " + offset.ToString("X2") + " s " + s.ToString("0,3") + " next " +
          (32 <= octet && octet < 128 ? new string((char)octet, 1).Quote() : octet.ToString("X2")) );
        if (0 == s) {
          if (0 == octet) {
            /* end of name */
            break;
          }
          // When the top two bits are set, the octet starts a two-byte pointer and its low six
          // bits are the high part of the target. Any other octet is a label length masked to six
          // bits.
          if (192 == (octet & 192)) {
            /* pointer follows, note the upper part of the jump */
            s = -1;
            pointer = octet & 63;
            jumps++;
          }
          else {
            /* length of the next label */
            s = octet & 63;
          }
          if (0 < buffer.Length && buffer[buffer.Length - 1] != '.')
            buffer.Append('.');
        }
        else if (s < 0) {
          /* second octet of the pointer, replant and restart */
          pointer = (pointer << 8) | octet;
          // Every pointer target is recorded, so reaching the same target twice counts as a loop
          // and throws instead of cycling forever. For example, the bytes C0 0C jump to offset
          // 0x0C.
          if (!targets.Add(pointer))
            throw new InvalidDataException("DNS name pointer loop at 0x" + pointer.ToString("X2") + ".");
          offset = pointer;
          s = 0;
        }
        else {
          buffer.Append((char)octet);
          s--;
        }
      }

      Trace("read name at 0x" + jumpOrigin.ToString("X2") + " " + buffer?.ToString());
      return buffer.ToString();
    }

    public string ReadName() {
      string result;
      if (BaseStream.Position < BaseStream.Length) {
        // The absolute offset is this reader's Offset plus its local position. SkipName then moves
        // the local stream past the name, which takes two bytes when the name is just a pointer.
        result = ReadName(Offset + BaseStream.Position);
        SkipName();
      }
      else {
        throw new EndOfStreamException("E3088-01: DNS reader EOF.");
      }
      return result;
    }

    public string ReadTextData() {
      int s;
      var stream = new MemoryStream();
      while (BaseStream.Position < BaseStream.Length) {
        // Reads length-prefixed strings up to the end of the stream and joins them with no
        // separator: 03 'a' 'b' 'c' 02 'd' 'e' gives "abcde", decoded as UTF-8.
        s = ReadByte();
        stream.Write( this.ReadBytes(s));
      }
      return System.Text.UTF8Encoding.UTF8.GetString(stream.ToArray());
    }

    /// <summary>
    /// Follows ReadName's state machine on the local stream without building text. A zero byte ends
    /// the name, and so does the second byte of a pointer, because a pointer is always the last
    /// part.
    /// </summary>
    private void SkipName() {
      int octet, s;
      bool fNext = true;
      s = 0;
      while (fNext) {
        octet = ReadByte();
        switch (s) {
          case 0:
            if (0 == octet) {
              fNext = false;
            }
            else {
              if (192 == (octet & 192)) {
                s = -1;
              }
              else {
                /* In the first octet: */
                s = octet & 63;
              }
            }
            break;

          case -1:
            /* Second octet of pointer has arrived. */
            fNext = false;
            break;

          default:
            s--;
            break;
        }
      };
    }

    void GetNameByOffset( int offset, out string result ) {
      if (!_names.TryGetValue(offset, out result)) {
        Trace("obtain name by offset " + offset + " ...");
        // A new reader over OriginalData, with Offset 0, skips to the requested offset and reads
        // the name there. The result is then cached for later calls with the same offset.
        var work = new DnsReader(Outer ?? this, 0, OriginalData);
        work.ReadBytes( offset );
        result = work.ReadName();
        _names.Add(offset, result);
      }
    }
  }

}
