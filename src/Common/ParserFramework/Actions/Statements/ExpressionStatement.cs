/*
 * Statement node wrapping one expression, as built by ExpressionReductionRule.
 */
namespace Common.ParserFramework.Actions.Statements {
	internal class ExpressionStatement : Statement {
		public ExpressionStatement(Expression e) => E = e;
		public Expression E { get; private set; }
	}
}
