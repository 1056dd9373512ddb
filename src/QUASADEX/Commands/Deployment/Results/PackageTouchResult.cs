/*
 * Reports a touched URI with its previous and next versions.
 */
namespace QUASADEX.Commands.Deployment.Results
{
	using QUASADEX.Attributes;
	using System;

	[HtmlConverter("PackageToHtmlConverter")]
	public class PackageTouchResult
	{
		public String URI;
		public Version Previous;
		public Version Next;
	}
}
