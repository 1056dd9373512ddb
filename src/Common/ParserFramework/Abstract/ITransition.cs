using Common.ParserFramework.Persisted;
using System;

namespace Common.ParserFramework.Abstract {
	interface ITransition {
		string Tag {
			get;
		}

		/// <summary>
		/// Transition type.
		/// </summary>
		TransitionKind Kind {
			get;
		}

		/// <summary>
		/// Set the trasition priority for evaluation at the current index. The higher value wins the selection.
		/// </summary>
		int Priority {
			// Among transitions that match, the highest value is chosen.
			get;
		}

		/// <summary>
		/// Head definition for a production transition
		/// </summary>
		IPrefix Head {
			get;
		}

		/// <summary>
		/// Production rule.
		/// </summary>
		IProductionRule Rule {
			get;
		}

		/// <summary>
		/// Predicate condition
		/// </summary>
		Type Predicate {
			get;
		}

		/// <summary>
		/// Selector condition.
		/// </summary>
		/// <param name="la">Reference to a Token object.</param>
		/// <returns></returns>
		bool Match(object la);
	}
}
