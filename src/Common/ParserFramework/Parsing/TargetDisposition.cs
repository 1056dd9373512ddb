namespace Common.ParserFramework.Parsing {
	enum TargetDisposition {
		/// <summary>
		/// Default constructor for comparison during error checking
		/// </summary>
		unspecified,

		/// <summary>
		/// Do neither push the compiled target, else add the argument to the argument list.
		/// </summary>
		bare,

		/// <summary>
		/// Create a single entry on the stack.
		/// </summary>
		result,

		/// <summary>
		/// Add to the argument stack.
		/// </summary>
		argument
	}
}
