/*
 * Defines one package record and the collection that yields such records through RecordSource.
 */
namespace QUASADEX.Commands.Deployment
{
	using QUASADEX.Attributes;
	using System;
	using System.Collections.Generic;

	[HtmlDecorator("DefaultDecorationManager")]
	public class PackageResultItem
	{
		[HtmlCellClass("data-key")]
		public String Name;
		public Int64 PackageID;
		public Int64 EntryID;
		public BinaryIdentifier Identifier;
		public String Version;
		/// <summary>
		/// Nullable, so a missing value stays distinct from zero.
		/// </summary>
		public Int64? Resident;
		[HtmlHiddenCell]
		public BinaryIdentifier PublicationChecksum;
		public BinaryIdentifier ContentChecksum;
		public String State;
		[HtmlHiddenCell]
		public Object Kind;
		public DateTime InsertTime;
		public Object[] Signers;
		[HtmlHiddenCell]
		public Object Source;
		public bool IsUpdatedAutomatically;
		[HtmlHiddenCell]
		public Object[] StereoTypes;
		[HtmlHiddenCell]
		public Object Description;
		public String Branch;
		public Int64 ReferenceCount;
	}

	[HtmlConverter("PackageToHtmlConverter")]
	[HtmlDecorator("DefaultDecorationManager")]
	public class PackageResultCollection : RecordSource<PackageResultItem>
	{
		/// <summary>
		/// Both lists start empty; GetRecords returns Items itself, so records added later also
		/// appear, and Sources is not part of the records.
		/// </summary>
		public List<Object> Sources = new List<object>();
		public List<PackageResultItem> Items = new List<PackageResultItem>();
		public override System.Collections.Generic.IEnumerable<object> GetRecords() => Items;
	}
}
