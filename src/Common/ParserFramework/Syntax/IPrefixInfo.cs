using System.Collections.Generic;

namespace Common.ParserFramework.Syntax {
	/// <summary>
	/// Use this interface to obtain information about the prefix.
	/// </summary>
	public interface IPrefixInfo {
		/// <summary>
		/// Identifies the prefix.
		/// </summary>
		string Tag { get; }

		/// <summary>
		/// Definition of the production that created the prefix.
		/// </summary>
		Production Origin { get; }
		/// <summary>
		/// The prefixes processed from the entry production to the current prefix.
		/// </summary>
		IEnumerable<Production> Path { get; }
	}
}
