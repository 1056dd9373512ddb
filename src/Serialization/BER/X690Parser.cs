using System;
using System.Collections.Generic;

namespace Serialization.BER
{
    /// <summary>
    /// X.690 BER parser: definite lengths in short and long form, and the indefinite length of
    /// constructed elements, ended by an end-of-contents 00 00.
    /// </summary>
    public class X690Parser : TLVParserBase
    {
        private int _position;
        // End offset of each open constructed element, -1 for an indefinite length.
        private readonly Stack<(Tag Tag, int End)> _open = new Stack<(Tag, int)>();

        public override bool Read()
        {
            Value = null;
            if (0 < _open.Count)
            {
                var top = _open.Peek();
                bool ended = top.End < 0
                    ? _position + 1 < Input.Length && Input[_position] == 0 && Input[_position + 1] == 0
                    : _position >= top.End;
                if (ended)
                {
                    if (top.End < 0) _position += 2;
                    else if (_position > top.End) throw new BERException("E5084-14: BER element overruns its parent.");
                    _open.Pop();
                    Tag = top.Tag;
                    Event = TLVParseEvent.LEAVE;
                    return true;
                }
            }
            if (_position >= Input.Length)
            {
                if (0 < _open.Count) throw new BERException("E5084-15: BER input ends inside an element.");
                return false;
            }

            Tag = ReadTag();
            int length = ReadLength();
            if (Tag.IsConstructed)
            {
                _open.Push((Tag, length < 0 ? -1 : _position + length));
                Event = TLVParseEvent.ENTER;
            }
            else
            {
                if (length < 0) throw new BERException("E5084-16: BER primitive element with indefinite length.");
                if (_position + length > Input.Length) throw new BERException("E5084-15: BER input ends inside an element.");
                Value = new byte[length];
                Array.Copy(Input, _position, Value, 0, length);
                _position += length;
                Event = TLVParseEvent.VALUE;
            }
            return true;
        }

        private byte NextByte()
        {
            if (_position >= Input.Length) throw new BERException("E5084-15: BER input ends inside an element.");
            return Input[_position++];
        }

        private Tag ReadTag()
        {
            int first = NextByte();
            int number = first & 0x1F;
            if (number == 0x1F)
            {
                number = 0;
                int b;
                do
                {
                    b = NextByte();
                    number = (number << 7) | (b & 0x7F);
                }
                while ((b & 0x80) != 0);
            }
            return new Tag((TagClass)(first >> 6), (first & 0x20) != 0, number);
        }

        /// <summary>
        /// Returns -1 for the indefinite form (0x80).
        /// </summary>
        private int ReadLength()
        {
            int first = NextByte();
            if (first < 0x80) return first;
            if (first == 0x80) return -1;
            int octets = first & 0x7F;
            if (octets > 4) throw new BERException("E5084-17: BER length too large.");
            int length = 0;
            for (int i = 0; i < octets; i++) length = (length << 8) | NextByte();
            if (length < 0) throw new BERException("E5084-17: BER length too large.");
            return length;
        }
    }
}
