/*
 * Writes DNS wire data: big-endian 16- and 32-bit values, packed header flags, types, classes, and
 * names as length-prefixed ASCII labels ending in a zero byte.
 */
using System;
using System.IO;
using System.Net;
using Communication.Interfaces.DNS.Query;

namespace Communication.Interfaces.DNS {

  public class DnsWriter
    : BinaryWriter
  {

    public DnsWriter(Stream buffer)
      : base(buffer) {
    }

    public void WriteBe16( ushort value ) {
      // HostToNetworkOrder swaps bytes on little-endian hosts, and the casts keep the bit pattern,
      // so 0x8180 is written as the bytes 81 80.
      Write(IPAddress.HostToNetworkOrder((short)value));
    }

    public void WriteBe32( uint value ) {
      Write(IPAddress.HostToNetworkOrder((int)value));
    }

    public void WriteFlags(
      bool isquery, 
      OperationCode opcode, 
      bool truncated = false, 
      bool recurserequested = false, 
      bool recurseavailable = false, 
      bool authoritative = false, 
      ResponseCode rcode = ResponseCode.NoError
    ) {
      int flags = 0;
      flags =  isquery ? 0x0000 : 0x8000;
      // The opcode fills bits 11 to 14, and rcode is ORed into the low bits without a mask, so
      // rcode must fit in four bits. Example: a response with opcode 0 and recursion requested and
      // available gives 0x8000 | 0x0100 | 0x0080 = 0x8180.
      flags |= ((int)opcode & 0x0f) << 11;
      flags |= (int)rcode;
      if (authoritative)
        flags |= 0x0400;
      if (truncated)
        flags |= 0x0200;
      if (recurserequested)
        flags |= 0x0100;
      if (recurseavailable)
        flags |= 0x0080;

      WriteBe16((ushort)flags);
    }

    public void WriteClass(DnsClass cls) => WriteBe16((ushort)cls);
    public void WriteType( DnsType type ) => WriteBe16((ushort)type);

    /// <summary>
    /// Write a name in its sequence of labels.  The last one
    /// being null terminated.
    /// </summary>
    public void WriteName(string name) {
      // Unlike DnsNameParser, this keeps each label's case. Empty labels from leading, trailing or
      // doubled dots are skipped.
      var labels = name.Split( new[] { '.' }, StringSplitOptions.RemoveEmptyEntries );
      
      foreach( var label in labels ) {
        var data = System.Text.Encoding.ASCII.GetBytes(label);
        Write((byte)data.Length);
        Write(data, 0, data.Length);
      }
      Write((byte)0);
    }
  }	


}
