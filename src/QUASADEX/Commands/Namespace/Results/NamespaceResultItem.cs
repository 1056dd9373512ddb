/*
 * Describes one row of a namespace listing, with HTML attributes that set each cell's CSS class,
 * make the name a link, right-align the size text and hide two columns.
 */
using System;
using System.Collections.Generic;
using Common;
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.Attributes.HTML;
using QUASADEX.Commands;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Workspace;


namespace QUASADEX.Commands.Namespace.Results
{
    [HtmlDataRowClassName("NamespaceResultItem")]
    [HtmlHeaderRowClassName("NamespaceResultTableHeader")]
    public class NamespaceResultItem
    {
		/// <summary>
		/// The name cell carries the data-item-key class and the row's link.
		/// </summary>
		[HtmlCellClass("data-item-key")]
		[HtmlCellLink("Name")]
        public string Name;

		[HtmlCellClass("NamespaceItemTemplate")]
        public string Template;

		[HtmlCellClass("FileSize")]
        public Int64 FileSize;

		/// <summary>
		/// Formatted size text kept beside the numeric FileSize; nothing here keeps the two in
		/// step.
		/// </summary>
		[HtmlCellContentAlignment(HorizontalContentAlignment.Right)]
		public string FileSizeText;

		[HtmlCellClass("ContentType")]
        public object ContentType;

		[HtmlCellClass("BinaryIdentifier")]
        public BinaryIdentifier Digest;

        public object Author;

		[HtmlCellClass("T0")]
        public DateTime? CreationTime;

		[HtmlCellClass("T1")]
        public DateTime? ChangeTime;

		public List< object> Actions;

		/// <summary>
		/// Hidden tick count beside the nullable ChangeTime; the two fields are set independently.
		/// </summary>
		[HtmlHiddenCell]
		public long ChangeTimeTicks;
		
		[HtmlHiddenCell]
		public object IconResource;
	}
}
