/*
 * Declares a dependency on another package: a required reference followed, in any order, by
 * optional PATH and INTENT clauses.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Commands.Publication;
	using System;
	using Common;
	using QUASADEX.Commands.Deployment.Elements;
	using QUASADEX.Attributes;

	[SyntaxSpecification(
	@"
        PackageReference . Reference = $ .
        {
            PATH general-string . LogicalPath = $ .
        |
            INTENT Intent . Specifier = $ .
        }
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageDependencyElement)]
	public class PackageDependencyElement : PackageElement, QUASADEX.Interfaces.IPublicationElement
	{
		/// <summary>
		/// A reference to another package that is required.
		/// </summary>
		[SerializationSyntax(1)]
		public PackageReference Reference;
		/// <summary>
		/// LogicalPath and Specifier stay null when PATH or INTENT is absent; ordinals 1 to 3
		/// follow the field order.
		/// </summary>
		[SerializationSyntax(2)]
		public String LogicalPath;
		[SerializationSyntax(3)]
		public Object Specifier;
	}

}
