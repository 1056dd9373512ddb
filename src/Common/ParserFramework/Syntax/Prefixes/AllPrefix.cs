/*
 * Prefix taken straight from a production, adding nothing of its own.
 */
#region using


using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Prefixes {
	internal class AllPrefix : Prefix {

		public AllPrefix(Production p)
			: base(p) {
		}

	} // class

} // ns
