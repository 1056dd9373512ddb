/*
 * Describes files drawn into a package from a source, with optional filter, recursion, destination
 * path and file name.
 */
using Common;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Language;

	[SyntaxSpecification(@"
        {
            identifier-with-suffix . Source = Translate($) .
        |
            FROM NamespacePathSpecifier . Source = $ .
        |
            FILTER
            (
                general-string . Filter = MakeString($) .
            |
                identifier-with-suffix . Filter = Translate($) .
            )
        |
            RECURSE . Recurse = 1 .
        |
            PATH LabelSyntax . RelativeDestination = $ .
        |
            NAME LabelSyntax . FileName = $ .
        |
            TRANSFORM NamespaceTransform . Source = $ .
        }
    ")]
	public class PackageIncludeElement : PackageElement
	{
		/// <summary>
		/// Set alike by the identifier, FROM and TRANSFORM clauses, so the last of them given
		/// determines its value.
		/// </summary>
		public object Source;
		/// <summary>
		/// Becomes true only through RECURSE.
		/// </summary>
		public bool Recurse;
		public object Filter;
		public object RelativeDestination;
		public object FileName;
	}
}
