namespace Common.ParserFramework.Syntax {
	/// <summary>
	/// Use this interface to collect information about the suffix.
	/// </summary>
	public interface ISuffixInfo {
		/// <summary>
		/// Current definition.
		/// </summary>
		Definition Definition { get; }

		/// <summary>
		/// Definition section left side element
		/// </summary>
		DefinitionReference Left { get; }

		/// <summary>
		/// Runtime definition
		/// </summary>
		Production Right { get; }
	}
}
