/*
 * Expression node holding the concatenated operand expressions in their given order.
 */
namespace Common.ParserFramework.Actions.Statements {
	internal class Concat : Expression {
		public Concat(params Expression[] args) =>
			Expressions = args;

		public Expression[] Expressions { get; private set; }
	}
}
