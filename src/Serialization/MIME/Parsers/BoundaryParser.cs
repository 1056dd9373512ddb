using System;
using System.Text;
using Common;
using Serialization.MIME.Abstract;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// Boundary parsing
	/// Draft Standard: 21 November 1996
	/// E2846-21: boundary is unique in the mime message.
	/// http://www.ietf.org/rfc/rfc2046.txt
	/// Each boundary parameter consists of 1 to 70 characters from a set of characters
	/// known to be very robust through mail gateways, and NOT ending with white space.
	/// </summary>
	internal abstract 
	class BoundaryParser
	{
		#region Fields		

		/// <summary>
		/// http://www.ietf.org/rfc/rfc2046.txt
		/// It is extremely important that the boundary string not appear inside any of the
		/// encapsulated parts, since it will be interpreted as the delimiter. 
		/// This means that the boundary string should contain at least one character that is not
		/// a hexadecimal digit since no line in an encapsulated quoted printable encoded document can
		/// consist entirely of such characters. 
		/// </summary>
		private BoundaryState _state			= BoundaryState.Initial;
		/// <summary>
		/// Holds up to 256 bytes of the candidate boundary. A longer value turns the line back into
		/// content.
		/// </summary>
		private readonly byte[] _boundary;
		private int _position;
		protected virtual bool Left 		{ get { return false; } }
		/// <summary>
		/// When true, a CR not followed by LF counts as content; when false, it marks the input as
		/// malformed.
		/// </summary>
		public bool IsBinary				= true;

		#endregion

		#region Constructor

		public BoundaryParser()
		{
			_boundary 						= new byte[256];
			_state 							= BoundaryState.Initial;
		}

		#endregion

		#region String

		public override string ToString()			{ return GetType().Name; }

		#endregion

		#region Parse

		/// <summary>
		/// Find the boundary.
		/// Ignore Epilogue part, which is possible here as well. WHY?
		/// Consider that the next step after boundary+ \r\n is header-analysis.
		/// In epilogue, this can cause unwanted problems.
		/// </summary>
		public bool Parse(byte[] buffer, int offset, ref int count)
		{
			bool ret;
			bool left = Left;
			int b;
			int ix, lx;

			lx = 0;
			for (ix = 0; ix < count; ix++)
			{
				// Only a dash at the very start of a line can begin a boundary.
				b = buffer[offset+ix];							// E2590-23
				switch (_state) 
				{
					case BoundaryState.Initial: 				// Initial valus							
					case BoundaryState.NewLine:					// Line Feed
					case BoundaryState.Complete:				// Full Boundary
						if (b == '-')
						{
							SetState(BoundaryState.DashOne);
						}
						else if (b == MimeCharacterSets.CarriageReturn)
						{
							SetState(BoundaryState.EndOfLine);
						}
						else
						{
							SetState(BoundaryState.Content);
						}
						break;

					case BoundaryState.DashOne:
						if (b == '-')
						{
							SetState(BoundaryState.Value);
						}
						else
						{
							SetState(BoundaryState.Content);
						}
						break;

					case BoundaryState.Value:
						if (MimeCharacterSets.IsBoundaryCharacter(b))
						{
							if (_position < _boundary.Length)
							{
								_boundary[_position++] = (byte)b;
							}
							else
							{
								SetState(BoundaryState.Content);
							}
						}
						else if (b == MimeCharacterSets.CarriageReturn)
						{
							SetState(BoundaryState.EndOfBoundaryLine);
						}
						else if (!MimeCharacterSets.IsSpace(b))
						{
							SetState(BoundaryState.Content);
						}
						break;
					case BoundaryState.Content:
						if (b == MimeCharacterSets.CarriageReturn)
						{
							SetState(BoundaryState.EndOfLine);
						}
						break;

					case BoundaryState.EndOfLine:
					case BoundaryState.EndOfBoundaryLine:
						if (b == MimeCharacterSets.LineFeed)
						{
							if (_state == BoundaryState.EndOfBoundaryLine)
							{
								SetState(BoundaryState.Complete);
							}
							else
							{
								SetState(BoundaryState.NewLine);
							}
						}
						else if (IsBinary)
						{
							SetState(BoundaryState.Content);
						}
						else
						{
							SetState(BoundaryState.Malformed);
						}
						break;
				}
				if (_state == BoundaryState.Complete)
				{
					// A complete line that is rejected is treated as content and the buffer is
					// cleared, so scanning goes on.
					if (CheckBoundary())
					{
						// Counts the LF as consumed.
						ix++;
						break;
					}
					SetState(BoundaryState.Content);
					_position = 0;
				}
				if (_state == BoundaryState.Content)
				{
					// lx marks the end of the bytes known to be content, so a partly seen boundary
					// is not counted in it.
					lx = ix + 1;											// E2590-23
				}

			}
			ret = (_state == BoundaryState.Complete);
			if (left)
			{
				// If boundaries are partial, consume their content.
				count = ix;
			}
			else
			{
				// If last boundary is partial, move content, but don't consume boundary.
				count = lx;
				SetState(BoundaryState.NewLine);
			}
			return ret;
		}

		#endregion

		#region Clear

		public void Clear()
		{
			_position 						= 0;
			_state 							= BoundaryState.Initial;
		}

		#endregion

		#region Virtuals

		protected virtual bool OnBoundaryFound(string boundary)
		{
			return false;
		}

		#endregion

		#region private functions

		private bool CheckBoundary()
		{
			string s 						= Encoding.ASCII.GetString(_boundary, 0, _position); // E2590-14
			s 								= s.TrimEnd();
			return OnBoundaryFound(s);
		}

		private void SetState(BoundaryState snew)
		{
			if (_state != snew)
			{
				// Leaving NewLine clears the collected boundary, so each candidate line starts
				// empty.
				if (_state == BoundaryState.NewLine)
				{
					_position 				= 0;
				}
				_state 						= snew;
			}
		}

		#endregion

		#region Boundary State

		private enum BoundaryState { Initial, NewLine, DashOne, Value, Content, Complete, EndOfLine, EndOfBoundaryLine, Malformed };
		#endregion

	}
}
