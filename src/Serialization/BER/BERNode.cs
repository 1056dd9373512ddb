/*
 * In-memory tree of X.690 tag-length-value elements, used both to build encodings and to read
 * decoded values. A node holds either a primitive byte value or, when its tag is constructed, a
 * lazily created child collection. WriteTo emits the tag, a definite length and the content,
 * recursing through children, and EncodedLength predicts the same byte count without writing.
 * Static Create* factories produce universal and context-specific nodes with the content encodings
 * X.690 expects, and the Get* methods decode those contents back. Parse builds a tree from bytes
 * through BERNodeFactory.
 */
using Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Serialization.BER
{
	[IncludeTypeAttribute(typeof(BERExtensions))]
	public class BERNode
	{
		/// <summary>
		/// This tag fixes whether the node is primitive or constructed, and Nodes and Value check
		/// it on every access.
		/// </summary>
		private Tag _tag = null;
		private byte[] _value = null;
		/// <summary>
		/// Created on first access to Nodes, so a constructed node with no children keeps this null
		/// and encodes as zero-length content.
		/// </summary>
		private BERNodeCollection _nodes = null;

		private const string _utctimeformat = "yyMMddHHmmss";
		private const string _generalizedtimeformat = "yyyyMMddHHmmss";

		public BERNode(Tag tag)
		{
			this._tag = tag;
		}

		public BERNode(Tag tag, byte[] value)
		{
			this._tag = tag;
			Value = value;
		}
        public BERNode(ObjectIdentifier oid)
        {
            _tag = UniversalTags.OBJECT_IDENTIFIER;
            Value = oid.GetBytes();
        }
        public static BERNode Parse(byte[] data)
		{
			return new BERNodeFactory().Parse(data);
		}

		public BERNodeCollection Nodes
		{
			get
			{
				// Reading Nodes on a primitive node throws, even when the caller only wants to
				// count children.
				if (!_tag.IsConstructed) throw new BERException("E3103-03: BER primitive element does not allow child nodes.");

				_nodes = _nodes ?? new BERNodeCollection();
				return _nodes;
			}
		}
		public byte[] Value
		{
			get
			{
				if (Tag.IsConstructed)
				{
					// For a constructed node, the value is the concatenated full encodings of its
					// children, recomputed on each read; it cannot be assigned.
					return Nodes.GetOuterBytes();
				}
				return _value;
			}
			set
			{
				if (Tag.IsConstructed) throw new BERException("E3103-02: BER can not set the value of a constructed element.");
				_value = value;
			}
		}
		public Tag Tag
		{
			get
			{
				return _tag;
			}
		}

		/// <summary>
		/// Content byte count: the primitive value's length, else the summed encoded lengths of the
		/// children, else 0.
		/// </summary>
		public int DataLength
		{
			get
			{
				int datalength = 0;
				if (_value != null)
				{
					datalength = _value.Length;
				}
				else if (_nodes != null)
				{
					datalength = _nodes.EncodedLength;
				}
				return datalength;
			}
		}
		public int EncodedLength
		{
			get
			{
				int datalength = DataLength;
				// Total TLV size. Example: a primitive with a one-byte tag and 300 content bytes
				// gives 1 + 3 + 300 = 304, because 300 needs the long length form 82 01 2C.
				return _tag.EncodedLength + CalculateEncodedLength(datalength) + datalength;
			}
		}

		public void WriteTo(System.IO.Stream s)
		{
			// The length is computed before anything is written, and children are written
			// recursively, so the output size matches EncodedLength.
			int datalength = DataLength;
			_tag.WriteTo(s);
			WriteEncodedLength(s, datalength);
			if (_value != null)
			{
				s.Write(_value, 0, _value.Length);
			}
			else if (_nodes != null)
			{
				_nodes.WriteTo(s);
			}
		}
		public byte[] GetOuterBytes()
		{
			byte[] bytes = null;
			using (var outer = new MemoryStream())
			{
				WriteTo(outer); // construct
				// The stream is rewound so the bytes just written can be read back into an array
				// of exactly its length.
				outer.Seek(0, SeekOrigin.Begin);
				bytes = new byte[outer.Length];
				outer.Read(bytes, 0, bytes.Length);
			}
			return bytes;
		}
		/// <summary>
		/// Must agree with WriteEncodedLength: lengths below 128 take one octet (short form);
		/// larger ones take one leading octet plus one per significant byte, e.g. 200 gives 2 and
		/// 70000 gives 4.
		/// </summary>
		private static int CalculateEncodedLength(int length)
		{
			int octets;
			if (length < 128) octets = 1;
			else
			{
				octets = 1;
				while (length > 0)
				{
					octets++;
					length >>= 8;
				}
			}
			return octets;
		}
		private static void WriteEncodedLength(System.IO.Stream s, int length)
		{
			if (length < 0)
			{
				throw new BERException("invalid length value");
			}

			int octets;
			if (length < 128) // short form
			{
				octets = 1;
				s.WriteByte((byte)length);
			}
			else // long form
			{
				octets = 0;
				for (int n = length; n > 0; n >>= 8)
				{
					octets++;
				}
				// The first octet sets bit 8 and carries the number of length octets that follow,
				// which are then written big-endian, e.g. 300 becomes 82 01 2C.
				s.WriteByte((byte)(0x80 | octets));
				for (int i = octets; 0 < i; i--)
				{
					s.WriteByte((byte)(length >> (8 * (i - 1))));
				}
			}
		}

         // Generates a univeral BER node
        public static BERNode CreateBoolean(bool value) { return new BERNode(UniversalTags.BOOLEAN, new byte[] { (byte)(value ? (byte)0x01 : (byte)0x00) }); }
        /// <summary>
        /// Treats the array as a big-endian magnitude and prepends 00 when its top bit is set, so
        /// it is not read back as negative: 80 becomes 00 80.
        /// </summary>
        public static BERNode CreateUnsignedInteger(byte[] unpadded)
        {
            byte[] padded;
            if (unpadded[0] >= 128)
            {
                padded = new byte[unpadded.Length + 1];
                Array.Copy(unpadded, 0, padded, 1, unpadded.Length);
            }
            else padded = unpadded;
            return new BERNode(UniversalTags.INTEGER, padded);
        }
        /// <summary>
        /// Builds the minimal big-endian bytes by peeling off the low byte on each pass and then
        /// reversing. For example, 0x8000 gives 80 00, which then gets a leading 00.
        /// </summary>
        public static BERNode CreateUnsignedInteger(ulong lval)
        {
            var list = new List<byte>();
            if (lval == 0)
            {
                list.Add((byte)0);
            }
            else
            {
                while (lval != 0)
                {
                    list.Add((byte)(lval & 0xff));
                    lval >>= 8;
                }
            }
            list.Reverse();
            if (!(list[0] < 128)) list.Insert(0, 0); // in case its negative, add a leading zero
            return new BERNode(UniversalTags.INTEGER, list.ToArray());
        }
        /// <summary>
        /// Produces the minimal two's-complement content in a nine-byte scratch buffer filled from
        /// the end; the spare byte leaves room for a sign pad after all eight bytes of a long.
        /// Examples: 128 writes 80 and then a 00 pad, giving 00 80; -129 writes 7F, leaves lval at
        /// -1, and gets an FF pad, giving FF 7F.
        /// </summary>
        public static BERNode CreateSignedInteger(long lval, Tag tag = null)
        {
            int i;
            const int len = 9;
            var buffer = new byte[len];
            // The loop stops once lval reaches 0 or -1; this relies on the arithmetic right
            // shift keeping negative values negative.
            for (i = buffer.Length; 0 < i && lval != 0 && lval != -1; lval >>= 8)
            {
                buffer[--i] = (byte)lval;
            }

            // Zero and -1 write no bytes in the loop, so they are encoded as a single 00 or FF.
            if (i == buffer.Length) buffer[--i] = (byte)lval;

            // After the loop lval is 0 or -1, so it carries the sign; a pad byte is added when the
            // top bit of the first written byte disagrees with it.
            var signbit = (lval < 0);
            var msb = buffer[i] & 0x80;

            if ((signbit == false) && (msb != 0)) buffer[--i] = 0x00;
            else if ((signbit == true) && (msb == 0)) buffer[--i] = 0xff;

            // The optional tag lets the same content be written under an implicit tag.
            var tag_ = tag ?? UniversalTags.INTEGER;

			var bytes = ByteArrayExtensions.Extract(buffer, i, len - i); ;
			return new BERNode(tag_, bytes);
        }
        /// <summary>
        /// Uses the same padding rule as CreateUnsignedInteger(byte[]), but always copies the
        /// array, so the node never shares the caller's buffer.
        /// </summary>
        public static BERNode CreateIntegerFromUnsignedBEBytes(byte[] bdigits)
        {
            bool unsigned = (bdigits[0] & 0x80) != 0; // see if the unsigned digits encode a negative value
            if (unsigned)
            {
                int len = bdigits.Length;
                var digits = new byte[1 + len];
                Array.Copy(bdigits, 0, digits, 1, len); // otherwise the BER engine will interprete it as a two's complimented integer.
                bdigits = digits;
            }
            return new BERNode(UniversalTags.INTEGER, bdigits.ToArray());
        }

        /// <summary>
        /// The first content octet of a BIT STRING counts the unused bits in the last byte. This
        /// method always writes 0 there, so it only represents whole-byte strings.
        /// </summary>
        public static BERNode CreateBitString(byte[] unpadded)
        {
			var padded = new byte[unpadded.Length + 1];
			Array.Copy(unpadded, 0, padded, 1, unpadded.Length);
            return new BERNode(UniversalTags.BIT_STRING, padded);
		}
        /// <summary>
        /// Writes a two-digit-year UTCTime with a trailing Z. The DateTime fields are formatted as
        /// given, with no conversion by Kind, and fractional seconds are dropped.
        /// </summary>
        public static BERNode CreateUTCTime(DateTime t)
		{
            var v = t.ToString(_utctimeformat) + "Z";
            return new BERNode(UniversalTags.UTCTime, Encoding.UTF8.GetBytes(v));
        }
        public static BERNode CreateGeneralizedTime(DateTime t)
        {
            var v = t.ToString(_generalizedtimeformat) + "Z";
            return new BERNode(UniversalTags.GeneralizedTime, Encoding.UTF8.GetBytes(v));
        }
        /// <summary>
        /// OfType skips null arguments, so they add no child; the CreateSetOf overloads add every
        /// argument as given.
        /// </summary>
        public static BERNode CreateSequence(params BERNode[] list)
        {
            var node = new BERNode(UniversalTags.SEQUENCE);
            foreach (var m in list.OfType<BERNode>())
            {
                node.Nodes.Add(m);
            }
            return node;
        }
        public static BERNode CreateSetOf(params BERNode[] list)
        {
            var node = new BERNode(UniversalTags.SET_OF);
            foreach (var m in list) node.Nodes.Add(m);
            return node;
        }
        /// <summary>
        /// Like CreateSetOf, but under a caller-chosen tag, which must be constructed because
        /// children are added through Nodes.
        /// </summary>
        public static BERNode CreateSetOf(Tag tag, params BERNode[] list)
        {
            var node = new BERNode(tag);
            foreach (var m in list) node.Nodes.Add(m);
            return node;
        }
        public static BERNode CreateOctetString(byte[] s, Tag tag = null)
        {
			if (null == tag) tag = UniversalTags.OCTET_STRING;
			return new BERNode(tag, s);
        }
        public static BERNode CreateIA5String(string s, Tag tag = null)
        {
			if (null == tag) tag = UniversalTags.IA5String;
			return new BERNode(tag, Encoding.ASCII.GetBytes(s));
        }
        public static BERNode CreateUTF8String(string s, Tag tag = null)
        {
			if (null == tag) tag = UniversalTags.UTF8String;
			return new BERNode(tag, Encoding.UTF8.GetBytes(s));
        }
        public static BERNode CreateObjectIdentifier(ObjectIdentifier oid)
        {
            return new BERNode(UniversalTags.OBJECT_IDENTIFIER, oid.GetBytes());
        }
        public static BERNode CreateObjectIdentifier(string oidtext)
        {
            var oid = Common.ObjectIdentifier.Parse(oidtext);
            return CreateObjectIdentifier(oid);
        }

        // Generates a context specific BER node
        public static BERNode CreateContextSpecific(int tagnumber)
        {
			// Uses a constructed context tag; children are added afterwards, e.g. through
			// WithNode.
			var node = new BERNode(new X690Tag(TagClass.CONTEXT, true, tagnumber));
			return node;
		}
		public static BERNode CreateContextSpecific(int tagnumber, BERNode node)
		{
			var wrapped = new BERNode(new X690Tag(TagClass.CONTEXT, true, tagnumber));
			wrapped.Nodes.Add(node);
			return wrapped;
		}
		/// <summary>
		/// Uses a primitive context tag carrying raw content, i.e. an implicitly tagged value.
		/// </summary>
		public static BERNode CreateContextSpecificValue(int tagnumber, byte[] value)
		{
			var node = new BERNode(new X690Tag(TagClass.CONTEXT, false, tagnumber),value);
			return node;
		}

		/// <summary>
		/// Returns this so that children can be chained onto a constructed node; it throws on a
		/// primitive node.
		/// </summary>
		public BERNode WithNode(BERNode node)
		{
			Nodes.Add(node);
			return this;
		}
		public BERNode WithNodes(IEnumerable<BERNode> nodes)
		{
			Nodes.AddRange(nodes);
			return this;
		}

		public Common.ObjectIdentifier GetObjectIdentifier()
		{
			return new Common.ObjectIdentifier(Value);
		}
        /// <summary>
        /// Drops a single leading 00 sign pad, undoing CreateUnsignedInteger: 00 80 gives 80. Only
        /// one byte is removed, and an empty value throws.
        /// </summary>
        public byte[] GetUnsignedInteger()
        {
            byte[] digits;
            if (Value[0] == 0)
            {
                digits = new byte[Value.Length - 1];
                Array.Copy(Value, 1, digits, 0, digits.Length);
            }
            else digits = Value;
            return digits;
        }
        /// <summary>
        /// Decodes big-endian two's complement. Starting from -1 when the first byte's top bit is
        /// set makes the shifted-in bytes sign-extend. For FF 7F: -1 shifted gives -256, plus 255
        /// gives -1; shifted again gives -256, plus 127 gives -129. Empty content returns 0.
        /// </summary>
        public int GetInt32()
        {
			int v = 0;
			var bytes = Value;
			if(bytes.Length != 0)
			{
				if (128 <= bytes[0]) v = (int)-1; // sign extend
				for (int i = 0; i < bytes.Length; i++)
				{
					v <<= 8;
					v += bytes[i];
				}
			}
			return v;
        }
		/// <summary>
		/// Same decode as GetInt32, widened to 64 bits.
		/// </summary>
		public Int64 GetInt64()
		{
			Int64 v = 0;
			var bytes = Value;
			if (bytes.Length != 0)
			{
				if (128 <= bytes[0]) v = (Int64)(-1); // sign extend
				for (int i = 0; i < bytes.Length; i++)
				{
					v <<= 8;
					v += bytes[i];
				}
			}
			return v;
		}
		/// <summary>
		/// Decodes exactly as GetInt64, including sign extension.
		/// </summary>
		public Int64 GetUnsignedInteger64()
		{
			Int64 v = 0;
			var bytes = Value;
			if (bytes.Length != 0)
			{
				if (128 <= bytes[0]) v = (Int64)(-1); // sign extend
				for (int i = 0; i < bytes.Length; i++)
				{
					v <<= 8;
					v += bytes[i];
				}
			}
			return v;
		}
		/// <summary>
		/// Does no sign extension: the bytes are taken as an unsigned magnitude, so FF gives 255,
		/// and a leading 00 pad adds nothing.
		/// </summary>
		public UInt64 GetUInt64()
		{
			UInt64 v = 0;
			var bytes = Value;
			if (bytes.Length != 0)
			{
				for (int i = 0; i < bytes.Length; i++)
				{
					v <<= 8;
					v += bytes[i];
				}
			}
			return v;
		}
		/// <summary>
		/// Strips the unused-bits octet written by CreateBitString without checking its value.
		/// </summary>
		public byte[] GetBitString()
		{
			byte[] bytes;
			if (Value.Length != 0)
			{
				bytes = new byte[Value.Length - 1];
				Array.Copy(Value, 1, bytes, 0, bytes.Length);
			}
			else
			{
				throw new BERException("E4056-09: BER extraction of BIT STRING failed.");
			}
			return bytes;
		}
		public string GetIA5String()
		{
			return Encoding.ASCII.GetString(Value, 0, Value.Length);
		}
		public string GetUTF8String()
		{
			return Encoding.UTF8.GetString(Value, 0, Value.Length);
		}
        /// <summary>
        /// Exactly one content byte is required, and any nonzero byte reads as true.
        /// </summary>
        public bool GetBooleanValue()
        {
			if(! (Value.Length == 1)) throw new BERException("E4056-07: specified value is not a boolean.");
			return Value[0] != 0;
        }
        public DateTime GetUTCTime()
        {
			var s = GetUTF8String();
            DateTime t;
            // The Z is trimmed, then the text is parsed exactly in the format CreateUTCTime
            // writes. The result has unspecified Kind, and texts with offsets or fractional
            // seconds are rejected.
            if(!DateTime.TryParseExact(s.TrimEnd('Z'), _utctimeformat, null, DateTimeStyles.None, out t))
            {
                throw new BERException("E4056-08: specified value is not a UTCTime.");
			}
            return t;
        }
        public DateTime GetGeneralizedTime()
        {
			var s = GetUTF8String();
            DateTime t;
            if (!DateTime.TryParseExact(s.TrimEnd('Z'), _generalizedtimeformat, null, DateTimeStyles.None, out t))
            {
                throw new BERException("E4056-08: specified value is not a GeneralizedTime.");
			}
            return t;
        }
    }
}
