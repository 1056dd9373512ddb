using System;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// Byte order mark (BOM) at the beginning of Unicode files
	/// http://en.wikipedia.org/wiki/Byte_Order_Mark
	/// UTF-8 byte order marks: 0xEF 0xBB 0xBF, which translates to the Unicode U+FEFF character encoded in UTF-8.
	/// </summary>
	internal class BomContentParser : IMimeParser
	{
		#region Bom Group
		private  BomState _state						= BomState.Initial;

		
		private enum BomState { Initial, First, Second, Match, Final };
		#endregion
		#region Parse
		/// <summary>
		/// Skips a leading UTF-8 BOM. On return, count is how many bytes to skip: 3 on a match,
		/// otherwise 0. Returns true once it has made up its mind.
		/// </summary>
		public bool Parse(byte[] buffer, int offset, ref int count)
		{
			int ix;
			int b;
			int moveTo 						= 0;
			for (ix = 0; ix < count; ix++)
			{
				b = buffer[offset + ix];

				if (_state == BomState.Initial)
				{
					if (b == 0xEF)
					{
						_state = BomState.First;
					}
					else
					{
						// Any byte that breaks the pattern ends the search without consuming it,
						// so a partial BOM is left in the content.
						_state = BomState.Final;
					}
				}
				else if (_state == BomState.First)
				{
					if (b == 0xBB)
					{
						_state = BomState.Second;
					}
					else
					{
						_state = BomState.Final;
					}
				}
				else if (_state == BomState.Second)
				{
					if (b == 0xBF)
					{
						_state = BomState.Match;
					}
					else
					{
						_state = BomState.Final;
					}
				}

				if (_state == BomState.Final)
				{
					break;
				}
				if (_state == BomState.Match)
				{
					moveTo 				= ix + 1;
					_state				= BomState.Final;
					break;
				}
			}
			count = moveTo;

			// False means a BOM may still be incomplete at the end of this buffer; the state
			// carries over to the next call.
			return (_state == BomState.Final);
		} 
		#endregion
	}
}
