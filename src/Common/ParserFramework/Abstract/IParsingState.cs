using Common.Tokens;
using System;
using System.Collections.Generic;

namespace Common.ParserFramework.Abstract {
	/// <summary>
	/// Index is the state's position in the table, as used by ITable's indexer.
	/// </summary>
	interface IParsingState {
		int Index { get; }

		/// <summary>
		/// Returns the transition to take whenever the transitions declared below cannot be
		/// applied to the current token.
		///
		/// <para>
		/// The identity of the token is not considered during the selection of the default transition.
		/// </para>
		/// </summary>
		ITransition DefaultTransition { get; }

		/// <summary>
		/// Returns the list of ordered transitions applicaple to the state.
		/// </summary>
		IEnumerable<ITransition> Transitions { get; }
	}
}
