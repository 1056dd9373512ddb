/*
 * Literal expression node that wraps its source token; ToString shows it as <Constant[token]>.
 */
using Common.Tokens;

namespace Common.ParserFramework.Actions.Statements {
	internal class Constant : Expression {
		public Constant(Token token) =>
			Value = token;

		public override string ToString() =>
			$"<Constant[{Value}]>";

		public Token Value { get; private set; }
	}
}
