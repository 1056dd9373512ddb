/*
 * Tracks one collection's mount bookkeeping as a state machine fed by queued events: a stored
 * table row, a report from the collection manager, or a mount result. Each public method queues
 * its event and returns a task that finishes when the handler calls Complete, passing the caught
 * exception if there is one. A row is accepted only in the initial state and leads to NotMounted,
 * collection reports switch between Mounted and NotMounted, and mount results lead to Mounted or
 * Failed. Entering Mounted or NotMounted asks the owning MountManager to write the entry back to
 * its table.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;

using DORLERIA.Notifications;
using DORLERIA.Publications;
using DORLERIA.Collections.Data;
using DORLERIA.Diagnostics;

using Common;
using Common.Stateful;
using Common.Collections;

namespace DORLERIA.Collections
{
	internal class MountEntry:StatefulObject
	{
		public string CollectionURI { get; }
		public string DisplayName { get; private set; }
		public string Description { get; private set; }
		/// <summary>
		/// Non-null only while the entry is in the Failed state.
		/// </summary>
		public Exception Error => (State as Failed)?.Error;
		public DateTime FirstMounted { get; private set; }
		public DateTime LastMounted { get; private set; }
		public int ID { get; }
		public string MountPath { get; set; }
		public MountManager Manager { get; }
		public string ManifestKind { get; private set; }
		public MountMode MountMode { get; private set; }
		public MountState MountState => GetMountState();
		public DateTime PublicationDate { get; private set; }
		public OrderedSet<string> Repositories { get; }

		public MountEntry(MountManager manager,string colluri)
		{
			Manager=manager;
			CollectionURI=colluri;
			Repositories=new OrderedSet<string>();
			ID=ObjectIDFactory.Allocate();
			AddHandler<ApplyRecordEvent>(ProcessApplyRecord);
			AddHandler<ReportCollectionEvent>(ProcessCollectionReport);
			AddHandler<ReportMountResultEvent>(ProcessReportMountResult);
			}

		protected bool Verbose => ClassTrace.IsTraceEnabled(typeof(DORLERIAMountVerboseTraceFlag));

		public override string ToString() { return GetType().Name+"("+ID.ToString()+")"; }

		class NotMounted:StateBase { public NotMounted() { } }

		class Mounting:StateBase { public Mounting() { } }

		class Mounted:StateBase { public Mounted() { } }

		class Failed:StateBase
		{
			public Exception Error { get; }
			public Failed(Exception error) { Error=error;}

			}

		/// <summary>
		/// The handlers catch this ApplicationException, so a failed check ends up as the error of
		/// the event's task.
		/// </summary>
		protected void Check(bool condition,string message=null) { if (!condition) { throw new ApplicationException(message??"M4940-04: mount entry check."); } }

		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			// LastMounted is stamped in UTC on each entry into Mounted; the manager copies its
			// first non-default value into the FirstMounted column.
			if (snew is Mounted) { LastMounted=DateTime.UtcNow; }
			// Mounting and Failed do not trigger a write-back to the mount table.
			if ((snew is Mounted)||(snew is NotMounted)) { Manager.SetEntryModified(this); }
			}

		class ApplyRecordEvent:WaitableEventTaskBase<DataRow,int> { public ApplyRecordEvent(DataRow parameters):base(parameters) { } }

		void ProcessApplyRecord(ApplyRecordEvent e)
		{
			Exception error=null;
			var row=e.Parameters;
			try
				{
				// Once a row has been applied the state has left Initial, so a second row for the
				// same entry reaches the else branch and fails its task.
				if (State is Initial)
					{
					// These direct casts throw on a null column, which the catch reports while the
					// entry stays in Initial; the later columns go through ReadColumnValue and
					// fall back to defaults.
					MountPath=NormalizeMountPath((string)row[nameof(MountPath)]);
					// The ';' separator matches the one the manager uses when it writes the
					// Repositories column.
					Repositories.AddRange(((string)row[nameof(Repositories)]).Split(';'));
					MountMode=(MountMode)row[nameof(MountMode)];
					DisplayName=ReadColumnValue<string>(row,nameof(DisplayName));
					PublicationDate=ReadColumnValue<DateTime>(row,nameof(PublicationDate));
					FirstMounted=ReadColumnValue<DateTime>(row,nameof(FirstMounted));
					SetState(new NotMounted());
					}
				else { throw new InvalidOperationException("E4933-10: cannot apply record in state ["+State?.ToString()+"]."); }
				}
			catch (Exception x) { this.Warning(true,"W4935-03: apply record failed: "+x.Message,x); error=x; }
			e.Complete(error);
			}

		class ReportCollectionEvent:WaitableEventTaskBase<ICollectionManagerEntry,int> { public ReportCollectionEvent(ICollectionManagerEntry parameters):base(parameters) { } }

		void ProcessCollectionReport(ReportCollectionEvent e)
		{
			Exception error=null;
			var centry=e.Parameters;
			try
				{
				Trace(Verbose,LogSeverity.Debug,"R4935-06: MM collection "+centry.CollectionURI.Quote()+" "+(centry.IsReady ? "mounted" : "unmounted")+" ...");
				// Path and mode are refreshed even when the collection is reported as not ready.
				MountPath=NormalizeMountPath(centry.FileName);
				MountMode=GetMountMode(centry);
				if (centry.IsReady)
					{
					// Repositories are replaced only when replication information is present;
					// otherwise the previous list is kept.
					if (centry.Replication is var replication && replication is object)
						{
						Repositories.Clear();
						Repositories.AddRange(replication.RepositoryBindings.Select(r => r.Location));
						}
					if (centry.Manifest is IPublicationManifest manifest && manifest is object)
						{
						DisplayName=manifest.DisplayName;
						ManifestKind=manifest.Template.ToString();
						Description=manifest.Description;
						}
					SetState(new Mounted());
					}
				else { SetState(new NotMounted()); }
				}
			catch (Exception x) { error=x.PruneToSignificant(); this.Warning(true,"W4934-06: report processing error: "+error.Message,error); }
			e.Complete(error);
			}

		class ReportMountResultEvent:WaitableEventTaskBase<MountTableResult,int> { public ReportMountResultEvent(MountTableResult parameters):base(parameters) { } }

		void ProcessReportMountResult(ReportMountResultEvent e)
		{
			Exception failure=null;
			try
				{
			var result=e.Parameters;
			Check(CollectionURI==result.CollectionURI);
			Trace(Verbose,LogSeverity.Information,"M4940-03: MM collection "+result.CollectionURI+" mount result:",ObjectDebugFormatter.ToDebugString(e.Parameters));
			// A result with neither an error nor a mount path changes nothing, and the task still
			// completes without error.
			if (e.Error is null && result.MountPath is string mountpath) 
				{
				mountpath=NormalizeMountPath(mountpath);
				if (mountpath!=MountPath) { MountPath=mountpath; }
				SetState(new Mounted());
				}
			else if (e.Error is Exception error) { SetState(new Failed(error)); }
				}
			catch (Exception x) { failure=x; this.Warning(true,"W4934-07: mount result processing error: "+x.Message,x); }
			e.Complete(failure);
			}

		MountState GetMountState()
		{
			if (State is NotMounted) { return MountState.NotMounted; }
			if (State is Mounting) { return MountState.Mounting; }
			if (State is Mounted) { return MountState.Mounted; }
			if (State is Failed) { return MountState.MountFailed; }
			// An entry still in Initial, with no row or report applied yet, maps to Unspecified.
			return MountState.Unspecified;
			}

		MountMode GetMountMode(ICollectionManagerEntry centry)
		{
			// Delete-pending wins: an entry that is both delete-pending and persistent gets
			// InvalidNoUnmount rather than AutoMount.
			if (centry.IsDeletePending) { return MountMode.InvalidNoUnmount; }
			if (centry.IsPersistent) { return MountMode.AutoMount; }
			return MountMode.ManualMount;
			}

		/// <summary>
		/// A value of any other type, such as DBNull from an empty column, yields default(T): null
		/// for a string, DateTime.MinValue for a date.
		/// </summary>
		T ReadColumnValue<T>(DataRow row,string colname) { return row[colname] is T ? (T)row[colname] : default(T); }

		public Task ApplyTableRecord(DataRow row) { return QueueEvent(new ApplyRecordEvent(row)).Task; }

		public Task Report(ICollectionManagerEntry centry) { return QueueEvent(new ReportCollectionEvent(centry)).Task; }

		public Task Report(MountTableResult result) { return QueueEvent(new ReportMountResultEvent(result)).Task; }

		/// <summary>
		/// Parsing and re-rooting gives one spelling for each path, so paths coming from rows,
		/// reports, results and queries compare equal with ==.
		/// </summary>
		public static string NormalizeMountPath(string argument) { return PathBuilder.Parse(argument).ToRootedPath(); }
		}

	}
