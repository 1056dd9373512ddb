/*
 * Names a resource by string, with an optional ASSEMBLY clause that sets the assembly to look in.
 */
namespace QUASADEX.Commands.Content.Specifiers
{
	[Common.SyntaxSpecificationAttribute("\r\n        general-string . ResourceName = $ .\r\n        [\r\n            ASSEMBLY AssemblySpecifier . Assembly = $ .\r\n        ]\r\n    ")]
	public class ResourceContentSpecifier : QUASADEX.Commands.ContentSpecifier
	{
		public object Assembly;

		public string ResourceName;
	}
}
