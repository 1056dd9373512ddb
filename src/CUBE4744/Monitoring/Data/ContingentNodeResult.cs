/*
 * One row per node in the viewer's node table. Column attributes give each field its link, width,
 * title, identity or optional flags. The field set covers addresses, the network name, the key
 * identifier, the storage key, key and node counts, BSUsed and the active quota.
 */
using System;

using Common;

namespace CUBE4744.Monitoring.Data

{
	public class ContingentNodeResult
	{
		/// <summary>
		/// Identity column carrying the actions menu for the row, 20px wide, titled from a resource
		/// key.
		/// </summary>
		[ColumnDescriptor(Link = "ActionsMenu", Identity = true, Width = "20px", Title = "{CV.R.ActionsColumn.Label}")]
		public string Actions;

		[ColumnDescriptor(null, false)]
		public string SAddress;
		[ColumnDescriptor(Link = "NetworkAddress")]
		public string SAddress8;

		[ColumnDescriptor(Link = "NetworkName")]
		public string NetworkName;

		[ColumnDescriptor(Link = "KeyIdentifier")]
		public string KeyIdentifier;

		[ColumnDescriptor(null, false)]
		public bool IsConsensusNode;
		/// <summary>
		/// Count columns take their titles from resource keys and are marked optional, as BSUsed
		/// and ActiveQuota also are.
		/// </summary>
		[ColumnDescriptor(Title = "{CV.R.Column.NumberOfKeys}", IsOptional = true)]
		public Int64 NumberOfKeys;

		[ColumnDescriptor(Title = "{CV.R.Column.NumberOfNodes}", IsOptional = true)]
		public Int32 NumberOfNodes;

		[ColumnDescriptor(null, false)]
		public string UPN;

		[ColumnDescriptor(Link = "StorageKey")]
		public string StorageKey;

		[ColumnDescriptor(IsOptional = true)]
		public decimal BSUsed;

		[ColumnDescriptor(IsOptional = true)]
		public long ActiveQuota;
	}
}
