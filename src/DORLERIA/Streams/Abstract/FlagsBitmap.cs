using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Streams.Abstract
{
	/// <summary>
	/// A bitmap that stores its bits in a list of bytes,
	/// where each byte except the last sets it's leading bit
	/// to 1 to indicate continuation. Thus the lowest 7 bits 
	/// in each byte are used to represent the bit values.
	/// </summary>
	public abstract class FlagsBitmap
	{
		public Byte[] Bytes
		{
			get { return _bytes.ToArray(); }
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FlagsBitmap"/> class.
		/// </summary>
		public FlagsBitmap()
		{
			_bytes = new List<Byte>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="FlagsBitmap"/> class.
		/// </summary>
		public FlagsBitmap(IEnumerable<Byte> list)
		{
			_bytes = list.ToList();
		}

		public Byte[] GetBytes() => _bytes.ToArray();

		/// <summary>
		/// This method turns the target flag off or on.
		/// </summary>
		protected void SetBit(Int32 index, Boolean value)
		{
			Int32 offset = index / 7;
			Int32 bit = index % 7;

			// Growing the list marks the current last byte with 0x80 before appending, so only the
			// final byte lacks the continuation bit.
			while (!(_bytes.Count > offset))
			{
				if (0 < _bytes.Count) _bytes[_bytes.Count - 1] |= 0x80;
				_bytes.Add(0);
			}

			if (value)
			{
				// bit is at most 6, so setting a flag never touches the 0x80 continuation bit.
				_bytes[offset] = (Byte)(_bytes[offset] | (1 << bit));
			}
			else
			{
				_bytes[offset] = (Byte)(_bytes[offset] & ~(1 << bit));
			}
		}

		/// <summary>
		/// An index past the stored bytes reads as false rather than throwing.
		/// </summary>
		protected Boolean GetBit(Int32 index)
		{
			Boolean result;
			Int32 offset = index / 7;
			Int32 bit = index % 7;

			if (offset < _bytes.Count)
			{
				result = (_bytes[offset] & (1 << bit)) != 0;
			}
			else
			{
				result = false;
			}

			return result;
		}

		private readonly List<Byte> _bytes;
	}
}
