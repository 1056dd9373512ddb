using Common.Tokens;
using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokenization;

namespace Common.ParserFramework.Syntax.Productions
{
	/// <summary>
	/// A keyword provides the way to validate a non-specific value of a
	/// certain token type. This can be used to distinguish between similar types in the
	/// tokization, for example a double quoted string is a string that can be used to constitute
	/// a variable name (for example, but without a context). The keyword compares
	/// the value of such a construct, given a context where it is used. The purpose is to
	/// allow equal values of differently typed tokens to be treated correctly, for example the
	/// same character string within a queotation as unquoted value.
	/// </summary>
	class Keyword : Elementary
	{
		public readonly Token Value;

		//
		// Constructor given a token value and a related token type.
		// Token values have to be safeguarded with the Token class, because
		// repeated tokens (for example a parenthesis) may have multiple cases of appearances.
		// (This is a strictly reductive approach, of course a conventional parser can be backtracked.)
		//
		public Keyword(Token value)
		{
			Value = value;
		}

		/// <summary>
		/// Overridden.
		/// </summary>
		public override string ToString()
		{
			return Name + "(" + Value.Value + ")";
		}

		//
		// Overridden.
		//
		internal override void SearchPrefixes(PrefixSearch search)
		{
			// Matching needs both the token type and its text, so equal text in differently typed
			// tokens (quoted and unquoted) stays distinct.
			search.AddPrefix(new TerminalPrefix(this, Value.GetType(), Value.Value));
		}

		//
		// Overridden.
		//
		internal override void WriteTo(TokenWriter writer)
		{
			// The keyword is written back as its literal text.
			writer.Write(Value.Value);
		}
	}
}
