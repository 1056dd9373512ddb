/*
 * Persists MountEntry state into the Mount table of the manager's data set and answers record
 * queries. Loading the data set creates one entry per row and feeds it that row; entries that
 * later reach Mounted or NotMounted send a modification event, which is written to the row at once
 * when the manager is Ready and otherwise parked until Ready is entered. Entries are kept in a
 * dictionary by collection URI under its own lock, so queries work on a copy.
 */
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using DORLERIA.Interfaces;
using DORLERIA.Serialization;
using DORLERIA.Notifications;
using DORLERIA.Diagnostics;
using DORLERIA.FileSystems;
using DORLERIA.Collections.Data;

using Common;
using Common.Stateful;
using Common.Collections;

namespace DORLERIA.Collections
{
	public partial class MountManager:DataSetMapper<MountManagerDataSet>,IMountManager
	{
		readonly Dictionary<string,MountEntry> _entries;
		/// <summary>
		/// Holds modification events that arrive before Ready; OnEnterState requeues them when the
		/// manager enters Ready.
		/// </summary>
		readonly WaitableEventQueue<MountEntryModifiedEvent> _pendingmodifications;

		class ReadRecordsEvent:WaitableEventTaskBase<MountTableQuery,MountTableRecord[]> { public ReadRecordsEvent(MountTableQuery parameters):base(parameters) { } }

		class RegisterEvent:WaitableEventTaskBase<MountTableRecord,MountTableResult> { public RegisterEvent(MountTableRecord parameters):base(parameters) { } }

		class DeleteEvent:WaitableEventTaskBase<string,MountTableResult> { public DeleteEvent(string parameters):base(parameters) { } }

		class MountEntryModifiedEvent:WaitableEventTaskBase<int>
		{
			public MountEntry Entry { get; }

			public MountEntryModifiedEvent(MountEntry mentry):base() { Entry=mentry; }

			}

		void ProcessMountEntryModified(MountEntryModifiedEvent e)
		{
			var mentry=e.Entry;
			try
				{
				if (State is Ready) { OnMountEntryModified(e.Entry); }
				else
					{
					// Deferring ...
					_pendingmodifications.Enqueue(e);
					}
				}
			catch (Exception x) { this.Warning(true,"W4934-03: mount entry modification error: "+x.Message,x); }
			}

		protected override void OnDataSetLoaded()
		{
			Trace(Verbose,"M4935-04: processing "+DS.Mount.Rows.Count+" record(s) ...");
			// The ApplyTableRecord tasks are not awaited here; each row is applied later, when its
			// entry processes the queued event.
			foreach (DataRow row in DS.Mount.Rows)
				{
				var colluri=(string)row[nameof(MountTableColumns.CollectionURI)];
				var mentry=GetEntry(colluri,true);
				mentry.ApplyTableRecord(row);
				}
			}

		void OnMountEntryModified(MountEntry mentry)
		{
			var newrow=false;
			var modified=false;
			var colluri=mentry.CollectionURI;
			// Find looks the row up by primary key; when it returns null a new row is built and
			// only added to the table after editing.
			var row=DS.Mount.Rows.Find(colluri);
			if (row is null)
				{
				row=DS.Mount.NewRow();
				row[nameof(MountTableColumns.CollectionURI)]=colluri;
				newrow=true;
				modified=true;
				}
			row.BeginEdit();
			modified|=WriteField<string>(row,nameof(MountTableColumns.MountPath),mentry.MountPath);
			modified|=WriteField<MountMode>(row,nameof(MountTableColumns.MountMode),mentry.MountMode);
			modified|=WriteField<string>(row,nameof(MountTableColumns.DisplayName),mentry.DisplayName);
			modified|=WriteField<string>(row,nameof(MountTableColumns.Description),mentry.Description);
			modified|=WriteField<DateTime>(row,nameof(MountTableColumns.PublicationDate),mentry.PublicationDate);
			modified|=WriteField<string>(row,nameof(MountTableColumns.ManifestKind),mentry.ManifestKind);
			// FirstMounted is filled once: only while the column is null and a mount has stamped
			// LastMounted, so later mounts never overwrite it.
			if (row.IsNull(nameof(MountTableColumns.FirstMounted)) && default(DateTime)!=mentry.LastMounted) { modified|=WriteField<DateTime>(row,nameof(MountTableColumns.FirstMounted),mentry.LastMounted); }
			// Joined with ';' so that ApplyRecord can split the column back into the same list.
			modified|=WriteField<string>(row,nameof(MountTableColumns.Repositories),mentry.Repositories.ToSeparatorList(";"));
			row.EndEdit();

			if (newrow) { DS.Mount.Rows.Add(row); }

			// Only a real change or a new row accepts the changes, queues a data-set modified
			// event and raises the table-changed notification.
			if (modified)
				{
				// Announce modified dataset (row table) ...
				DS.Mount.AcceptChanges();
				QueueEvent(new DataSetModifiedEvent());
				NotificationDispatcher.Raise("chat:notification:mount-table-changed",mentry.CollectionURI,null);
				}
			}

		bool ReadRecords(ReadRecordsEvent e)
		{
			// Runs on the manager's event queue; queries read a copy of _entries taken under its lock.
			MountEntry[] snapshot;
			lock (_entries) { snapshot=_entries.Values.ToArray(); }
			// Filtering and conversion run outside the lock on the snapshot, so entries added in
			// the meantime are not in this result.
			e.Result=snapshot.Where(r => MatchQuery(r,e.Parameters)).Select(ConvertEntry).ToArray();
			return true;
			}

		MountTableRecord ConvertEntry(MountEntry mentry)
		{
			var result=new MountTableRecord();
			result.CollectionURI=mentry.CollectionURI;
			result.Repositories=mentry.Repositories?.ToList();
			result.MountState=mentry.MountState;
			result.MountPath=mentry.MountPath;
			result.MountMode=mentry.MountMode;
			result.FirstMounted=mentry.FirstMounted;
			result.ManifestKind=mentry.ManifestKind;
			result.DisplayName=mentry.DisplayName;
			result.Description=mentry.Description;
			return result;
			}

		MountEntry GetEntry(string colluri,bool createif)
		{
			MountEntry entry;
			lock (_entries)
				{
				// Lookup, creation and insertion happen under one lock, so two callers asking for
				// the same URI receive the same entry.
				if (!_entries.TryGetValue(colluri,out entry) && createif)
					{
					entry=new MountEntry(this,colluri);
					_entries.Add(colluri,entry);
					Trace(Verbose,"M4933-12: collection "+colluri.Quote()+" -> ["+entry+"] registered.");
					}
				}
			return entry;
			}

		/// <summary>
		/// Inventory and hidden collections are never tracked; Report returns a completed task for
		/// them.
		/// </summary>
		bool ShouldTrackEntry(ICollectionManagerEntry entry) { return !(entry.IsInventory || entry.IsHidden); }

		bool MatchQuery(MountEntry r,MountTableQuery q)
		{
			var result=true;
			// Each criterion that is set narrows the result with AND, and a default query matches
			// every entry; for example, AutoMountOnly together with a MountPath keeps only
			// auto-mount entries at that normalized path.
			if (q.AutoMountOnly) { result&=(r.MountMode==MountMode.AutoMount); }
			if (q.CollectionURI is string colluri) { result&=(r.CollectionURI==colluri); }
			if (q.MountPath is string mountpath)
				{
				mountpath=MountEntry.NormalizeMountPath(mountpath);
				result&=(r.MountPath==mountpath);
				}
			return result;
			}
		}
	}
