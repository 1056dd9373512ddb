using Common.ParserFramework.Syntax.Productions;

namespace Common.ParserFramework.Syntax.Suffixes
{
	/// <summary>
	/// A conversion suffix is one that is defined in the context of a certain subsequent
	/// production. The only reason for this must be that the production is formally required
	/// but is in conflict within the current parsing state, so that an insertion of such a
	/// suffix can achieve a continuation within a state.
	/// </summary>
	internal class ConversionSuffix : Suffix
	{
		/// <summary>
		/// Adds nothing to the base suffix; the type alone marks the conversion case, and Right
		/// stays null.
		/// </summary>
		public ConversionSuffix(DefinitionReference p) : base( p )
		{
		}
	}
}
