/*
 * Dataset named "Dashboard" that holds a single bucket table, exposed through Buckets.
 */
using System.Data;

using DORLERIA.Dashboard.Tables;

namespace DORLERIA.Dashboard
{
	public class DashboardDataSet : DataSet
	{
		public BucketTable Buckets { get; }

		public DashboardDataSet() : base("Dashboard")
		{
			this.Tables.Add(this.Buckets = new BucketTable());
		}
	}
}
