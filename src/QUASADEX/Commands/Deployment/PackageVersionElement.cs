/*
 * Records a package version label and an optional build time.
 */
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Commands.Publication.Elements;
using Common;
using System;


namespace QUASADEX.Commands.Deployment
{
	[SyntaxSpecification(@"
        LabelSyntax . Version = $ .
        {
            BUILT general-string . SetBuildTime($) .
        }
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageVersionElement)]
	[HtmlConverter("PackageToHtmlConverter")]
	public class PackageVersionElement : PackageElement, QUASADEX.Interfaces.IPublicationElement
	{
		[SerializationSyntax(1)]
		public Object Version;
		[SerializationSyntax(2)]
		public DateTime BuildTime;

		/// <summary>
		/// Uses DateTime.Parse under the current culture, throwing FormatException on unparseable
		/// text; without BUILT, BuildTime stays DateTime.MinValue.
		/// </summary>
		void SetBuildTime(String s)
		{
			BuildTime = DateTime.Parse(s);
		}
	}
}
