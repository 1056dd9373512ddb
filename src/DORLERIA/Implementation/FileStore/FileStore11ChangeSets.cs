/*
 * Keeps an in-memory list of change sets read from the store and appends new ones through the
 * store's event queue. Publish drops removed changes and queues an AppendChangeSetEvent. It then
 * blocks until the handler registered in the constructor serializes and writes the set, which
 * fails unless the store is connected. While headers are read, change-set entries are deserialized
 * into the list and other kinds go to the base class. Fetch returns the sets after a caller-held
 * position, under the lock, and advances that position.
 */
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Serialization;
using Common;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QUASADEX.Attributes;
using DORLERIA.Interfaces;

namespace DORLERIA.Implementation.FileStore
{
	public abstract class FileStore11ChangeSets : FileStore10Abstract
	{
		readonly private IChangeSetSerializer _serializer;
		readonly private object _cslock = new object();
		/// <summary>
		/// Guarded by _cslock. It is filled only through AddChangeSet, not by Write, so a published
		/// set shows up in Fetch only once it is read back from headers.
		/// </summary>
		readonly private List<ChangeSet> _changesets;

		protected override IChangeSetSerializer ChangeSetSerializer => _serializer;

		// construction
		public FileStore11ChangeSets()
			: base()
		{
			_serializer = new XmlChangeSetSerializer(this, false);
			_changesets = new List<ChangeSet>();
			this.AddHandler<AppendChangeSetEvent>(ProcessAppendChangeSet);
		}

		// access
		// reading: data driven
		public IEnumerable<ChangeSet> Fetch(
			ref object pointer)
		{
			// get
			int record = pointer == null ? 0 : (int)pointer;
			// A null pointer means start at 0. ToList runs inside the lock so the lazy Skip does
			// not enumerate the list after release. For example, pointer 3 with 5 sets stored
			// returns 2 sets and sets the pointer to 5.
			IEnumerable<ChangeSet> csets;
			lock (_cslock)
			{
				csets = Read(record).ToList();
				record += csets.Count();
			}
			pointer = record;

			// return
			return csets;
		}

		// publish
		// writing: event driven
		public override void Publish(
			ChangeSet cset,
			ChangeSetPublishParameters parameters)
		{
			cset = FilterChangeSetBefore(cset);
			// The wait returns only after ProcessAppendChangeSet calls Complete on this event.
			this.QueueEvent(new AppendChangeSetEvent(cset)).WaitAndValidate();
		}

		// overrides
		// changeset event
		protected override void ProcessHeader()
		{
			// Change-set headers are consumed here, and any other kind falls through to the base
			// chain.
			if (Reader.Current.Kind == SyntaxIdentifier.ChangeSet)
			{
				Stream s = Reader.ReadContent();
				AddChangeSet(s);
			}
			else
			{
				base.ProcessHeader();
			}
		}

		// event handlers
		class ChangeSetSerializationErrorEvent : ErrorEvent
		{
			public ChangeSetSerializationErrorEvent(
				Exception error)
				: base(error) { }
		}

		class AppendChangeSetEvent : FileStoreWaitableEvent
		{
			public readonly ChangeSet CS;
			public AppendChangeSetEvent(
				ChangeSet cs)
			{
				CS = cs;
			}
		}
		void ProcessAppendChangeSet(
			AppendChangeSetEvent e)
		{
			Exception error = null;
			try
			{
				// validate
				if (!(State is FileStore01State.Connected))
				{
					throw new InvalidOperationException(
						$"E2922-06: file store [{this}] is not connected in state [{State}].");
				}

				// write
				Write(e.CS);
			}
			catch (Exception ex)
			{
				error = ex;
			}
			// Reached on both the success and the failure path, so the caller waiting in Publish
			// is always released, with the captured error or null.
			e.Complete(error);
		}

		protected ChangeSet FilterChangeSetBefore(
			ChangeSet cset)
		{
			// remove removed
			cset = cset.Filter(DefaultChangeSetFilter);
			return cset;
		}

		protected void AddChangeSet(
			ChangeSet cset)
		{
			lock (_cslock)
			{
				_changesets.Add(cset);
			}
		}

		/// <summary>
		/// Keeps every change except those whose disposition is Removed.
		/// </summary>
		bool DefaultChangeSetFilter(
			ChangeSetFilterArgs e)
		{
			var add = e.Change.Disposition != ChangeDisposition.Removed;
			return add;
		}

		void AddChangeSet(
			Stream s)
		{
			ChangeSet cset;
			try
			{
				cset = _serializer.Read(s)
					.WithSource(this);
			}
			catch (Exception e)
			{
				// A set that fails to deserialize is reported as an event and skipped instead of
				// stopping header processing.
				this.QueueEvent(new ChangeSetSerializationErrorEvent(e));
				return;
			}
			AddChangeSet(cset);
		}

		void Write(
			ChangeSet cset)
		{
			using (var m = new MemoryStream())
			{
				_serializer.Write(cset, m);
				// Rewinds the stream so WriteContent copies the serialized bytes from the start.
				m.Position = 0;
				TraceWrite(cset);
				Writer.WriteKind(SyntaxIdentifier.ChangeSet);
				Writer.WriteContent(m);
			}
		}

		/// <summary>
		/// Only called by Fetch while _cslock is held. A start past the end yields an empty
		/// sequence.
		/// </summary>
		IEnumerable<ChangeSet> Read(
			int start)
		{
			// read in start
			var css = _changesets.Skip(start);

			// return
			return css;
		}
	}
}
