/*
 * Identifies a package by name, with optional catalog, required version and branch clauses in any
 * order.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;
	using QUASADEX.Commands;
	using QUASADEX.Commands.Catalog;
	using Common;
	using System;
	using System.Xml.Serialization;

	[SyntaxSpecification(
	@"
        general-string . Name = $ .
        {
            ON CatalogSpecifier . Catalog = $ .
        |
            VERSION general-string . VersionRequired = MakeString($) .
        |
            BRANCH LabelSyntax . Branch = $ .
        }
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageReference)]
	[HtmlConverter("PackageToHtmlConverter")]
	public sealed class PackageReference
	{
		[SerializationSyntax(1)]
		public object Catalog;
		[SerializationSyntax(2)]
		public String Name;
		[SerializationSyntax(3)]
		public object VersionRequired;
		[SerializationSyntax(4)]
		public object Branch;

		public PackageReference()
		{
		}

		public PackageReference(string identifier)
		{
			Name = identifier;
		}

		/// <summary>
		/// Copies the four fields by reference, so the Catalog, VersionRequired and Branch objects
		/// are shared with other; a null other throws NullReferenceException.
		/// </summary>
		public PackageReference(PackageReference other)
		{
			Name = other.Name;
			Catalog = other.Catalog;
			VersionRequired = other.VersionRequired;
			Branch = other.Branch;
		}

		/// <summary>
		/// Omits the branch part when Branch is null; for example Name "core" with Branch "dev"
		/// gives "PackageReference(core, dev)", and without a branch "PackageReference(core)".
		/// </summary>
		public override string ToString()
		{
			return GetType().Name + "(" + Name + (Branch == null ? null : ", " + Branch) + ")";
		}
	}
}
