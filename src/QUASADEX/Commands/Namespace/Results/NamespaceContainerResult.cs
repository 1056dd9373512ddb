/*
 * Holds one namespace container row for HTML display, with identity and timing details, a header
 * rendered as a link, and a hidden icon resource.
 */
using System;

using Common;

using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;


namespace QUASADEX.Commands.Namespace.Results
{
	public class NamespaceContainerResult
	{
		public string URI;
		public object Implementation;
		public object StereoType;
		public long RootID;
		public DateTime CreateTime;
		public DateTime ChangeTime;

		/// <summary>
		/// The header cell becomes an action link using the cfslhtml: scheme, with a command text
		/// that names the #URI field.
		/// </summary>
		[HtmlActionLink(@"cfslhtml:", "workspace rendering #URI")]
		public object Header;
		public object Owner;

		[HtmlHiddenCell]
		public string IconResource;
	}
}
