/*
 * Pairs a relative path in the package with a presentation-action stereotype, written as a string,
 * FOR, then the stereotype; both fields carry serialization ordinals.
 */
using QUASADEX;
using QUASADEX.Commands.Publication;
using Common;
using QUASADEX.Commands.Language;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;

	[SyntaxSpecification(
	@"
        general-string . RelativeURI = $ .
        FOR
        PresentationActionStereoType . Purpose = $ .
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageEssentialElement)]
	public class PackageEssentialElement : PackageElement
	{
		[SerializationSyntax(1)]
		public string RelativeURI;
		[SerializationSyntax(2)]
		public StereoType Purpose;
	}
}
