using Common.ParserFramework.Persisted;
using Common.ParserFramework.Syntax;
using System.Collections.Generic;

namespace Common.ParserFramework.Abstract {
	interface IProductionRule {
		bool Eat { get; }

		int SNext { get; }

		/// <summary>
		/// The number of entries to add to the stack
		/// </summary>
		int SPush { get; }

		/// <summary>
		/// Returns the number of entries to remove from the stack. Usually, the number is greater by one
		/// than the number of added or replaced elements. A value equal to -1 means that no element is
		/// poped from the stack. If the value is 0 or positive then the current Token is removed from
		/// the input stream.
		/// </summary>
		int PopCount { get; }

		bool IsEmpty { get; }

		/// <summary>
		/// Associated semantic actions.
		/// </summary>
		IEnumerable<RuleAction> Actions { get; }

		/// <summary>
		/// Types of the syntax nodes this rule builds.
		/// </summary>
		TypeCollection SyntaxType { get; }

		bool IsCreate { get; }
	}
}
