namespace Common.ParserFramework.Syntax.Productions
{
	/// <summary>
	/// Provides delimeters for sequences in productions. These are used
	/// to separate symbols - different than semicolons, these are not terminal symbols
	/// but represent sequence relationships.
	/// </summary>
	internal abstract class Delimiter : Elementary
	{
		/// <summary>
		/// Not used because there are no delimiters defined yet
		/// in the grammar of productions.
		/// </summary>
		protected Delimiter()
		{
		}
	}
}
