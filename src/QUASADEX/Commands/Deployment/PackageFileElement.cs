/*
 * Places one file at Path, with content from a command result, a copied namespace path or a
 * content specifier.
 */
using Common;
using System;

namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Commands.Language;

	[SyntaxSpecification(@"
        general-string . Path = $ .
        [
            FROM
            ICommandWithResult . Content = $ .
        |
            COPY
            NamespacePathSpecifier . Content = $ .
        |
            ContentSpecifier . Content = $ .
        ]
    ")]
	public class PackageFileElement : PackageElement
	{
		public String Path;
		/// <summary>
		/// Null when no content clause follows the path.
		/// </summary>
		public object Content;
	}
}
