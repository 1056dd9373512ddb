/*
 * Turns a name-like token on top of the stack into a production according to its spelling. A
 * single-quoted string becomes the token type of its inner token. All-lowercase or dashed
 * lowercase becomes a token type that the parser looks up. All-uppercase becomes a literal
 * keyword. Anything else becomes a definition reference, unless a '<' sits just below it.
 */
using System.Text.RegularExpressions;
using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;
using System.Linq;
using System;

namespace Common.ParserFramework.Syntax.ReductionRules
{
	class KeywordReductionRule : SyntaxReductionRule
	{
		/// <summary>
		/// Matches "name" or "end-of-line", but not "Name" or "a--b". This test runs before the
		/// uppercase one.
		/// </summary>
		static readonly Regex _islowercase = new Regex(@"^[a-z]+(\-[a-z]+)*$");
		/// <summary>
		/// Matches "IF", but not "If" or "IF2". Mixed-case names such as "Expr" fall through to a
		/// definition reference.
		/// </summary>
		static readonly Regex _isuppercase = new Regex(@"^[A-Z]+$");

		//
		// Pattern.
		//
		private static readonly Predicate Pattern =
			PredicateFactory.ClassTypes( typeof(Identifier), typeof(DashedString), typeof(QuotedString) );

		public override bool Apply(ReductionStack s, object la)
		{
			Token t;

			if (!s.TryGet(-1, out t))
				return false;

			if (!Pattern(t))
				return false;

			string value = t.Value;

			if (t is SingleQuotedString)
			{
				System.Collections.Generic.IEnumerable<Token> skip = ((Composite)t).Elements;

				// More than three elements throws. The element after the first is taken as the
				// character's token.
				if (skip.Count() > 3)
				{
					//
					// A character, not a string, must be given.
					//
					throw new Exception("single quoted string may contain only one character.");
				}

				Token inner = skip.Skip(1).First();

				s.Replace(1, new TokenType(inner.GetType()));
				return true;
			}
			//
			// Check pattern action.
			//
			else if (_islowercase.IsMatch(value))
			{
				s.Replace(1, CreateTokenTypeRule(s, t));
				return true;
			}
			else if (_isuppercase.IsMatch(value))
			{
				s.Replace(1, new Keyword(t));
				return true;
			}
			else if (!s.Match<AngleBracketLeft>(-2))	//< then only plain names allowed.
			{
				// With '<' just below, the method returns false and leaves the token unreduced.
				s.Replace(1, new DefinitionReference(t));
				return true;
			}
			else
				return false;
		}

		private TokenType CreateTokenTypeRule(ReductionStack s, Token token)
		{
			return new TokenType(((SyntaxDefinitionParser)s).GetTokenType(token));
		}
	}
}
