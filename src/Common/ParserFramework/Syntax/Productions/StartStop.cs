/*
 * Delimiters that open and close an outer production: Start's prefix is the StartOfFile token, and
 * Stop's prefix is the EndOfFile token.
 */
#region using

#endregion

namespace Common.ParserFramework.Syntax.Productions {

	internal class Start : Delimiter {

		internal override void SearchPrefixes(PrefixSearch search) {
			search.AddPrefix(new Prefixes.TerminalPrefix(this, typeof(Tokens.StartOfFile)));
		}

	}

	internal class Stop : Delimiter {

		internal override void SearchPrefixes(PrefixSearch search) {
			search.AddPrefix(new Prefixes.TerminalPrefix(this, typeof(Tokens.EndOfFile)));
		}

	}

} // ns
