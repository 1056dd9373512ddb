/*
 * Statement node that assigns an expression to the property named by the identifier token's value.
 */
using Common.Tokens;

namespace Common.ParserFramework.Actions.Statements {
	internal class PropertyAssignment : Statement {
		Identifier _id;
		public string PropertyName {
			get => _id.Value;
		}
		public Expression Value { get; private set; }

		public PropertyAssignment(Identifier propname, Expression value) {
			_id = propname;
			Value = value;
		}
	}
}
