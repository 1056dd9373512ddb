/*
 * Holds a namespace listing for HTML display, together with its container path, navigation path,
 * URIs, header and available actions. As a record source it reports NamespaceResultItem as the row
 * type and returns Items. Items, RelativePath and Actions start empty, while Content and Navigator
 * stay null until set.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX;
using QUASADEX.Commands.Presentation;
using QUASADEX.Commands.Workspace;
using QUASADEX.Attributes.HTML;
using QUASADEX.Attributes;
using QUASADEX.Commands.Database;
using QUASADEX.Interfaces;


namespace QUASADEX.Commands.Namespace.Results
{
	/*********************************************************************************************/
	[HtmlConverter("NamespaceResultToHtmlConverter")]
	[HtmlDecorator("NamespaceDecorationManager")]
	[HtmlComponent("quasadex.ui.namespaces")]
	public class NamespaceResultCollection : IRecordSource
	{
		public NamespacePathSpecifier Container;

		/// <summary>
		/// Two independent flags, so both or neither may be set; nothing here keeps them exclusive.
		/// </summary>
		public bool IsDirectory;
		public bool IsFile;

		/// <summary>
		/// Null unless assigned, unlike the initialized lists in this class.
		/// </summary>
		public List< NamespaceContentResult> Content;
		public NavigatorResultPath Navigator;

		public List< NamespaceResultItem> Items = new List<NamespaceResultItem>();
		/// <summary>
		/// Starts empty, so code can append segments without a null check.
		/// </summary>
		public List< String> RelativePath = new List<string>();

		public string BaseURI;
		public string URI;

		public string Header;
		public string DynamicURI;
		public List< ActionCommandDescriptor> Actions = new List< ActionCommandDescriptor>();

		/*****************************************************************************************/
		public Type GetRecordType() { return typeof(NamespaceResultItem); }
		/*****************************************************************************************/
		public IEnumerable< object> GetRecords() { return Items; }
	}
}
