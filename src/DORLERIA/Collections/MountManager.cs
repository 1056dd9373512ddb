using System;
using System.Threading.Tasks;
using System.Collections.Generic;

using DORLERIA.Interfaces;
using DORLERIA.Serialization;
using DORLERIA.FileSystems;
using DORLERIA.Collections.Data;

using Common;
using Common.Stateful;
using Common.Collections;
using DORLERIA.Diagnostics;

namespace DORLERIA.Collections
{
	/// <remarks>
	/// The mount manager is responsible for permanently persisting (managing in form of a "mount table")
	/// mounting information about collection managers.
	///
	/// It is a service to the collection manager. For each reported collection there is a "bookkeeping" record
	/// being opened/created. This record allows persisting the collection-level meta information
	/// - e.g. mounting/unmounting, but also listing the repositories (e.g. as a convenience) that it uses.
	/// By design, the MM is <b>not</b> involved in the processes of mounting and unmounting.
	/// </remarks>
	public partial class MountManager:DataSetMapper<MountManagerDataSet>,IMountManager
	{
		public int ID { get; }

		public override IFileAccessor Accessor { get; }

		public MountManager(IFileAccessor accessor)
		{
			Accessor=accessor??throw new ArgumentNullException("accessor");
			ID=ObjectNumberFactory.GetNextID();
			// Initialize private state ...
			_entries=new Dictionary<string,MountEntry>();
			_pendingmodifications=new WaitableEventQueue<MountEntryModifiedEvent>();
			// Register message handlers ...
			AddHandler<ReadRecordsEvent>(e => this.ProcessUserRequest(e,ReadRecords));
			AddHandler<MountEntryModifiedEvent>(ProcessMountEntryModified);
			}

		protected bool Verbose => Common.ClassTrace.IsTraceEnabled(typeof(DORLERIAMountVerboseTraceFlag));

		public override string ToString() { return GetType().Name+"("+ID.ToString()+")"; }

		protected override bool ShowEvents => base.ShowEvents||ClassTrace.IsTraceEnabled(typeof(DORLERIAMountManagerEventsTraceFlag));

		protected override MountManagerDataSet CreateDataSet() { return new MountManagerDataSet(); }

		// Exposed DORLERIA API
		// Read-out mount records (query would let you filter) ...
		public Task<MountTableRecord[]> ReadMountRecords(MountTableQuery query=null)
		{
			query=query??new MountTableQuery();
			return QueueEvent(new ReadRecordsEvent(query)).Task;
			}

		// Register for persisting
		public Task Register(MountTableRecord record) { return QueueEvent(new RegisterEvent(record)).Task; }

		/// <summary>
		/// Results for collections that have no entry yet are ignored; the task completes at once
		/// and does not wait for the entries to handle them.
		/// </summary>
		public Task Report(MountTableResult[] results)
		{
			foreach (var result in results)
				{
				var mentry=GetEntry(result.CollectionURI,false);
				mentry?.Report(result);
				}
			return Task.FromResult(0);
			}

		public Task Delete(string collectionuri) { return QueueEvent(new DeleteEvent(collectionuri)).Task; }

		// DORLERIA Host/Tracking API ...

		// The CM reporting its mounting state to the MM.
		public Task Report(ICollectionHost colhost)
		{
			// The host must also implement ICollectionManagerEntry, or this cast throws
			// InvalidCastException.
			var centry=(ICollectionManagerEntry)colhost;
			// Creates the entry on the first report, so collections appear in the table once they
			// report.
			return ShouldTrackEntry(centry) ? GetEntry(centry.CollectionURI,true).Report(centry) : Task.FromResult(0);
			}

		// Maintenance
		public Task Save() { return QueueEvent(new SaveEvent()).Task; }

		/// <summary>
		/// Queued rather than called directly, so the row write runs on the manager's queue and not
		/// on the entry's.
		/// </summary>
		internal void SetEntryModified(MountEntry mentry) { QueueEvent(new MountEntryModifiedEvent(mentry)); }

		protected override void OnEnterState(StateBase snew)
		{
			base.OnEnterState(snew);
			// Deferred modifications are re-queued once Ready is reached, so none are lost at
			// startup.
			if (snew is Ready) { _pendingmodifications.Requeue(e => QueueEvent(e)); }
			}
		}
	}
