/*
 * Reserved principal names; Anonymous matches the literal used by AnonymousPrincipal and
 * CreateAnonymous.
 */
namespace Security
{
	public static class PrincipalBuiltInNames
	{
		public const string Anonymous = "anonymous";
		public const string Public = "public";
		public const string Owner = "owner";
	}
}
