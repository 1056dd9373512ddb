/*
 * Prefix for an external definition, exposing that definition's class type for serialization.
 */
#region using

using System;

using Common.ParserFramework.Syntax.Definitions;
using Common.Tokens;

#endregion

namespace Common.ParserFramework.Syntax.Prefixes {
	internal class ExternalPrefix : Prefix {

		ExternalDefinition _definition;
		public Type ClassType => _definition.ClassType;

		public ExternalPrefix(ExternalDefinition edef) : 
			base(edef) {
			_definition = edef;
		}

		public override string ToString() {
			return "?-> " + Tag;
		}

		/// <summary>
		/// Accepts any token except a FileDelimiter or a Semicolon; a null token also passes.
		/// </summary>
		public override bool Match(Token token) {
			return !(token is FileDelimiter) && !(token is Semicolon);
		}

	} // class

} // ns
