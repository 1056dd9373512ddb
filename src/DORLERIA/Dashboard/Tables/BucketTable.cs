using System;
using System.Data;

namespace DORLERIA.Dashboard.Tables
{
	/// <summary>
	/// Data Buckets are provided by a publishing workspace.
	/// </summary>
	public class BucketTable : DataTable
	{
		/// <summary>
		/// URI is the primary key and may not be null; the other columns may be null.
		/// </summary>
		public BucketTable() : base("Bucket")
		{
			var c1 = this.Columns.Add("URI", typeof(String));
			c1.AllowDBNull = false;

			this.Columns.Add("FirstSeen", typeof(DateTime));

			this.Columns.Add("LastAccess", typeof(DateTime));

			this.Columns.Add("ContainerURI", typeof(String));

			this.PrimaryKey = new DataColumn[] { c1 };
		}
	}
}
