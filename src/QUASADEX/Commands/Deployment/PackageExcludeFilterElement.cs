/*
 * Holds the exclude patterns of a package in one string field.
 */
using System;
using System.Xml.Serialization;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;
	using Common;
	using System.Linq.Expressions;

	[SyntaxSpecification(@"
        Element = general-string . AddFilter($) . ;

        [
            Element . Filter = $ .
        |
            '(' Element { ',' Element } ')'
        ]
    ")]
	[SerializationSyntax(SyntaxIdentifier.PackageExcludeFilterElement)]
	[HtmlConverter("PackageToHtmlConverter")]
	public class PackageExcludeFilterElement : PackageElement
	{
		[SerializationSyntax(1)]
		public String Filter;
		[GeneratorIgnore]
		void AddFilter(string filter)
		{
			// The first pattern is stored as given; each later one is passed with the current
			// value to ToSeparatorList with ';', so patterns accumulate in order.
			Filter = Filter == null ? filter : new[] { Filter, filter }.ToSeparatorList(";");
		}
	}
}
