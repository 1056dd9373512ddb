/*
 * Statement node holding statements in order. StatementListReductionRule grows it in place through
 * AddStatement.
 */
using System.Collections.Generic;
using System.Text;

namespace Common.ParserFramework.Actions.Statements {
	internal class StatementList : Statement {
		List<Statement> _statements;
		public IEnumerable<Statement> Statements { get => _statements; }

		public StatementList(params Statement[] statements) {
			_statements = new List<Statement>(statements);
		}

		/// <summary>
		/// Joins the item strings with single spaces, so two ExpressionStatement items give
		/// &lt;StatementList:{ ExpressionStatement ExpressionStatement }&gt;.
		/// </summary>
		public override string ToString() {
			var sb = new StringBuilder();
			foreach (var item in _statements) {
				if (sb.Length > 0)
					sb.Append(" ");
				sb.Append(item.ToString());
			}
			return "<StatementList:{ " + sb?.ToString() + " }>";
		}

		public void AddStatement(Statement statement) => _statements.Add(statement);
	}
}
