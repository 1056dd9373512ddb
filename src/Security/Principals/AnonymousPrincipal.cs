/*
 * Fixed principal named anonymous that, unlike its base, reports a trusted name.
 */
namespace Security.Principals
{
	internal class AnonymousPrincipal : BasicPrincipal
	{
		public AnonymousPrincipal() : base("anonymous") { }

		public override bool IsTrustedName
		{
			get { return true; }
		}
	}
}
