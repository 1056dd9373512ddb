/*
 * Holds the tokens that the syntax definition parser collects between two dot separators; it is
 * pushed as one stack item and prints them separated by spaces.
 */
using System.Collections.Generic;
using System.Diagnostics.Contracts;

using Common.Tokenization;
using Common.Tokens;

namespace Common.ParserFramework
{
	public class RuleAction
	{
		public IEnumerable<Token> Tokens { get; }

		public RuleAction(IEnumerable<Token> tokens)
		{
			this.Tokens = tokens;
		}

		public override string ToString()
		{
			return "RuleAction(" + this.Tokens.ToSeparatorList(" ") + ")";
		}
	}
}
