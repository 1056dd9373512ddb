/*
 * Reports the package manager's state, here only the active branch name.
 */
namespace QUASADEX.Commands.Deployment.Results
{
	using QUASADEX.Attributes;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Interfaces;
	using Common;
	using System;

	[HtmlConverter("PackageToHtmlConverter")]
	public class PackageManagerStatus
	{
		public String ActiveBranch;
	}
}
