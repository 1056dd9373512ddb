using Serialization.MIME.Abstract;

namespace Serialization.MIME.Parsers
{
	/// <summary>
	/// A parser that reads content and returns false at boundaries. The boundaries are checked,
	/// so boundaries on same level are skipped and boundaries out of scope are signaled.
	/// Protocol, or "high level" Mime structure is held on the stack by IMimeParsingContext.
	/// </summary>
	internal class BoundedContentParser : BoundaryParser, IMimeParser
	{
		private readonly IMimeParsingContext _mpc;

		private int _index					= 0;

		/// <summary>
		/// True, so a partial boundary's bytes are consumed and not handed back.
		/// </summary>
		protected override bool Left 		{ get { return _left; } }
		private bool _left					= true;

		public int Index					{ get { return _index; } }

		public BoundedContentParser(IMimeParsingContext mpc)
		{
			_mpc							= mpc;
		}

		protected override bool OnBoundaryFound(string boundary)
		{
			// The first boundary is checked differently from the ones after it; each accepted
			// boundary moves Index forward.
			bool ret = _mpc.CheckBoundary(boundary, (_index == 0));
			if (ret)
			{
				_index++;
			}
			return ret;
		}
	}
}
