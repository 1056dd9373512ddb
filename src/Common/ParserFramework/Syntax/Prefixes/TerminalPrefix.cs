/*
 * Prefix for one token class, optionally with a fixed text; the serializer stores the class as a
 * TokenKind and the text as a string reference.
 */
#region using

using System;

using Common.ParserFramework.Syntax.Productions;
using Common.Tokens;

#endregion

namespace Common.ParserFramework.Syntax.Prefixes {
	internal class TerminalPrefix : Prefix {

		public TerminalPrefix(Elementary origin, Type type) :
			base(origin, type) {
		}

		public TerminalPrefix(Elementary origin, Type type, string value) :
			base(origin, type, value) {
		}

	} // class

} // ns
