/*
 * Collects comma-separated expressions in order. ValueListReductionRule creates it from the first
 * two values and appends each later one through AddValue.
 */
using System.Collections.Generic;

namespace Common.ParserFramework.Actions.Expressions {
	internal class ValueList : Expression {
		public IEnumerable<Expression> Values {
			get => _values;
		}

		List<Expression> _values = new List<Expression>();

		public ValueList(params Expression[] values) {
			_values = new List<Expression>(values);
		}

		public void AddValue(Expression value) {
			_values.Add(value);
		}
	}
}
