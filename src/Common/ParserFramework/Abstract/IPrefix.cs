using Common.ParserFramework.Persisted;
using Common.ParserFramework.Syntax;
using Common.Tokens;
using System;

namespace Common.ParserFramework.Abstract {
	/// <summary>
	/// Head definition for a production transition.
	/// 
	/// <para>
	/// The interface represents a recursive, mutually exclusive descriptor that represents either a terminal
	/// or a production. The valid configuration is that one of the two properties (Production, Token)
	/// must be null.
	/// </para>
	/// <para>
	/// Other properties are set as follows:
	///		the Match method uses either the definition in the Production class else the Token class;
	///		the transition kind selector is Head == null [ ? All : Production == null ? Dispatch : NoTerminal ];
	///		the semantic action Syntax == Head == null ? null : Head.CreateSemanticSyntax(); and
	///		the lookahead selector is based on the Token Class
	/// </para>
	/// </summary>
	interface IPrefix {
		/// <summary>
		/// Exactly one of Production or Token is expected to be set; the other must be null.
		/// </summary>
		string Tag {
			get;
		}

		Type Predicate {
			get;
		}

		string Value {
			get;
		}

		Production Origin {
			get;
		}

		/// <summary>
		/// Matches the token using either the defined Production or the Token.
		/// </summary>
		/// <param name="token"></param>
		/// <returns>Returns whether the intent matches the oject.</returns>
		bool Match(Token token);
	}
}
