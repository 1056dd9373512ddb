using System.Collections.Generic;

namespace Common.ParserFramework.Abstract {
	interface ITable {
		/// <summary>
		/// Initial state label
		/// </summary>
		int Initial { get; }

		/// <summary>
		/// List of recognized final states labels.
		/// </summary>
		int Final { get; }

		/// <summary>
		/// Starting state identifier, Gets the real initial state for the current production.
		/// Reduction rules are used to identify arguments on the parsing stack.
		/// </summary>
		int Start { get; }

		/// <summary>
		/// End of recognition state identifier. at this point, the argument stack is handled in a different way depending on
		/// whether the call is a request for a list, an individual element else a void element call.
		/// </summary>
		int Stop {
			get;
		}

		/// <summary>
		/// Select the next state based on the current state.
		/// </summary>
		/// <param name="index"></param>
		/// <returns></returns>
		IParsingState this[int index] { get; }

		/// <summary>
		/// Chooses the transition for the state at sindex given the lookahead token.
		/// </summary>
		ITransition SelectTransition(int sindex, object lookahead);
	}
}
