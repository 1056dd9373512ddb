using Common;

namespace QUASADEX.Commands.Deployment.Elements
{
	using QUASADEX.Attributes;

	/// <summary>
	/// The serialization ordinal 1 must stay in line with SyntaxIdentifier.PackageBranchElement
	/// readers.
	/// </summary>
	[SyntaxSpecification(@"
        LabelSyntax . Branch = $ .
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageBranchElement)]
	[HtmlConverter("PackageToHtmlConverter")]
	public class PackageBranchElement : PackageElement
	{
		/// <summary>
		/// The name of the development branch to confine this package to.
		/// </summary>
		[SerializationSyntax(1)]
		public object Branch;
	}
}
