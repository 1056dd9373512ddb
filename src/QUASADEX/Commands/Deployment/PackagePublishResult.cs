/*
 * Reports a published package: its identifier and version elements, location, keywords, signers
 * and catalog publication results.
 */
namespace QUASADEX.Commands.Deployment
{
	using System;
	using QUASADEX;
	using QUASADEX.Attributes;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Publication.Elements;

	[HtmlConverter("PublicationRecordToHtmlConverter")]
	public class PackagePublishResult
	{
		public PackageIdentifierElement Identifier;
		public PackageVersionElement Version;
		public Object Location;
		public IQualifier Keywords;
		public Object[] Signers;
		public CatalogPublishResult[] Publications;
	}
}
