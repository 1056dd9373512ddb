/*
 * Production matching one token class: its prefix is a TerminalPrefix with that class and no text,
 * and it prints as the class name in lower case.
 */
#region using

using System;

using Common.ParserFramework.Syntax.Prefixes;
using Common.Tokenization;

#endregion

namespace Common.ParserFramework.Syntax.Productions {

	internal class TokenType : Elementary {

		public Type Type { get; private set; }

		internal override void SearchPrefixes(PrefixSearch search) {
			search.AddPrefix(new TerminalPrefix(this, Type));
		}

		public TokenType(Type classtype) {
			Type = classtype;
		}

		internal override void WriteTo(TokenWriter writer) {
			writer.Write(Type.Name.ToLower());
		}

	} // class

} // ns
