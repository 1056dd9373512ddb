/*
 * Records when each URI was first and last reported as used, and returns those records with the
 * most recent access first. Read and ReportItemUsage each wrap their argument in an event and
 * queue it through the DataSetMapper base. The handlers registered in the constructor pass those
 * events through ProcessUserRequest to ProcessRead or ProcessUsageReport, and both work on the
 * shared DS dataset. The file accessor behind the dataset is a synchronized accessor on a fixed
 * file name, created on first use.
 */
using System;
using System.Diagnostics;
using System.IO.Compression;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Data;
using System.Linq;

using Lazy = System.Lazy<DORLERIA.Interfaces.IFileAccessor>;

using Common;

using DORLERIA.Interfaces;
using DORLERIA.Serialization;

using DORLERIA.Collections;
using DORLERIA.Collections.Data;

namespace DORLERIA.Dashboard
{
	public class DORLERIADashboardManager : DataSetMapper<DashboardDataSet>, IDashboardManager
	{
		private readonly Lazy _accessor;

		public override IFileAccessor Accessor
		{
			get { return this._accessor.Value; }
		}

		public ICollectionManager Collections { get; }

		public string FileName { get { return "/@/dashboard/dds.xml"; } }

		public DORLERIADashboardManager(ICollectionManager collections)
		{
			this.Collections = collections;
			// The accessor is not built here; it is created the first time Accessor is read.
			_accessor = new Lazy(ValidateAccessor);

			// Each handler routes one event type, queued by the public methods below, to its
			// processing method.
			AddHandler((UsageReportEvent e) => this.ProcessUserRequest(e, this.ProcessUsageReport));
			AddHandler((ReadEvent e) => this.ProcessUserRequest(e, this.ProcessRead));
		}

		protected bool Verbose => false;

		private IFileAccessor ValidateAccessor()
		{
			return new SynchronizedFileAccessor(this.Collections, this.FileName, LockDomain.WorldWithConsensus);
		}

		protected override DashboardDataSet CreateDataSet() { return new DashboardDataSet(); }

		public Task<DashboardItemStatus[]> Read(DashboardReadParameters parameters)
		{
			return this.QueueEvent(new ReadEvent(parameters)).Task;
		}

		public Task ReportItemUsage(ItemUsageReport report)
		{
			return this.QueueEvent(new UsageReportEvent(report)).Task;
		}

		private class UsageReportEvent : WaitableEventTaskBase<ItemUsageReport, int>
		{
			public UsageReportEvent(ItemUsageReport parameters) : base(parameters)
			{
			}
		}

		private bool ProcessUsageReport(UsageReportEvent e)
		{
			var parameters = e.Parameters;
			string URI = parameters.URI;

			var now = UniqueTimeSource.GetUniqueTime();

			Trace(this.Verbose, LogSeverity.Information,
				$"M4975-01: usage report {URI.Quote()} ({e.Parameters.Event.ToString()}) ...");

			// Find looks up the primary key URI, so repeated reports for one URI update a single
			// row. FirstSeen and ContainerURI are only set when the row is first inserted.
			var row = DS.Buckets.Rows.Find(e.Parameters.URI);
			if (row == null)
			{
				row = DS.Buckets.NewRow();
				row["URI"] = URI;
				row["ContainerURI"] = parameters.ContainerURI;
				row["FirstSeen"] = now;
				DS.Buckets.Rows.Add(row);
			}
			row.BeginEdit();
			row["LastAccess"] = now;
			row.EndEdit();
			// Accepting changes moves the inserted or edited row to the unchanged state.
			if (DS.HasChanges()) { DS.AcceptChanges(); }

			return true;
		}

		private class ReadEvent : WaitableEventTaskBase<DashboardReadParameters, DashboardItemStatus[]>
		{
			public ReadEvent(DashboardReadParameters parameters) : base(parameters)
			{
			}
		}

		private bool ProcessRead(ReadEvent e)
		{
			// Rows are sorted by LastAccess descending: an item accessed at 11:00 is listed before
			// one accessed at 10:00.
			var view = new DataView(DS.Buckets, null, "LastAccess Desc", DataViewRowState.CurrentRows);
			e.Result = view.Cast<DataRowView>().Select(v => ConvertRowToItem(v.Row)).ToArray();
			return true;
		}

		private DashboardItemStatus ConvertRowToItem(DataRow row)
		{
			DashboardItemStatus item = new DashboardItemStatus();
			// The casts expect non-null times, and ProcessUsageReport sets FirstSeen on insert and
			// LastAccess on every report.
			item.FirstSeen = (DateTime)row["FirstSeen"];
			item.LastAccess = (DateTime)row["LastAccess"];
			item.WorkspaceURI = (String)row["URI"];
			return item;
		}
	}
}
