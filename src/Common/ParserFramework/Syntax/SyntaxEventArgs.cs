/*
 * Carries a name awaiting resolution and the production found for it.
 */
namespace Common.ParserFramework.Syntax
{
	public class SyntaxEventArgs
	{
		public string NameToResolve;
		public Production Result;
	}
}
