namespace Common.ParserFramework.Abstract {
	/// <summary>
	/// Indicate the type of the transition.
	/// </summary>
	enum TransitionKind {
		/// <summary>
		/// General transition. The symbol does not matter. Just move to
		/// the next parse state.
		/// </summary>
		All,

		/// <summary>
		/// The transition expects a terminal value. The next token in the stream matches the target name.
		/// </summary>
		Terminal,

		/// <summary>
		/// A selector transition based on a token class alone.
		/// </summary>
		Dispatch,

		/// <summary>
		/// The transition expects a nonterminal value. A noterminal value is the result of a previous
		/// token sequence reduction.
		/// </summary>
		NonTerminal
	}
}
