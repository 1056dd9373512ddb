/*
 * Expression node that refers to a token by index: a lone $ gives 0, and $3 gives 3.
 */
namespace Common.ParserFramework.Actions.Statements {
	internal class TokenValue : Expression {
		public TokenValue(int index) =>
			Index = index;

		public override string ToString() =>
			$"<TokenValue[{Index}]>";

		public int Index { get; private set; }
	}
}
