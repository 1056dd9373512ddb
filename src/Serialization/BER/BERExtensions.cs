/*
 * Helper extensions around BER nodes: pretty-printing a node, or raw bytes after parsing them
 * first; mapping a generic value to a primitive node; checking a node's tag; and draining a stream
 * into a byte array. Pretty-printing is delegated to Utility.BerPrettyPrint, and parsing to
 * BERNode.Parse.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Serialization.BER
{
    public static class BERExtensions
    {
        public static string ToPrettyString(this BERNode node)
        {
            return Utility.BerPrettyPrint(node);
		}
		public static string ToPrettyString(this byte[] data)
		{
			// A null array yields the text "(null)"; malformed bytes make BERNode.Parse throw
			// BERException instead.
			if(data != null)
			{
				var n = BERNode.Parse(data);
				return Utility.BerPrettyPrint(n);
			}
			else
			{
				return "(null)";
			}
		}
		/// <summary>
		/// The node of a value: an OCTET STRING for bytes, an INTEGER for a number; null for null.
		/// </summary>
		public static BERNode EncodeValue<V>(V value)
		{
			// The pattern match tests the runtime value, so an int passed with V = object still
			// becomes an INTEGER. Any other type, long included, throws NotSupportedException
			// naming the static type V.
			switch (value)
			{
				case null: return null;
				case byte[] octets: return BERNode.CreateOctetString(octets);
				case int number: return BERNode.CreateSignedInteger(number);
				default: throw new NotSupportedException("BER encoding of [" + typeof(V).Name + "] was not supported.");
			}
		}
		public static void ValidateTag(this BERNode node, Tag tag)
		{
			if (node.Tag != tag)
			{
				var error = string.Format("BER validation error, expected {0} found {1}.",tag, node.Tag);
                throw new BERException(error);
			}
		}
		public static byte[] ReadAllBytes(this Stream stream)
		{
			byte[] bytes;
			// Seekable streams are read from position 0, whatever the current position, with one
			// Read call sized to Length. Other streams are copied from wherever they currently
			// stand.
			if (stream.CanSeek)
			{
				bytes = new byte[stream.Length];
				if(stream.CanSeek)stream.Position = 0;
				stream.Read(bytes, 0, bytes.Length);
			}
			else
			{
				MemoryStream o = new MemoryStream();
				stream.CopyTo(o);
				bytes = o.ToArray();
			}
			return bytes;
		}
    }
}
