/*
 * Holds a parsed method call. The identifier token supplies the method name, and Arguments stays
 * null for the parameterless form.
 */
using Common.Tokens;

namespace Common.ParserFramework.Actions.Expressions {
	internal class Call : Expression {
		Token _id;
		public string MethodName {
			get => _id.Value;
		}
		public Expression Arguments { get; private set; }

		public Call(Token id) {
			_id = id;
		}

		public Call(Token id, Expression arguments) : this(id) {
			Arguments = arguments;
		}

	}
}
