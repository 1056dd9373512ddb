/*
 * Defines the state and event types for a catalog that works over a single stream. It also
 * declares the stream hooks that subclasses must implement. The state types range from empty and
 * idle through modified, opening and failed, and the open states carry the Stream in use. Waitable
 * events carry the arguments and results of Read, Update, Delete and Commit. Load and save
 * completion events carry the exception that ended the operation, if there was one. Every state
 * and event reports its runtime type name from ToString, so traces show which one is involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Common;
using Security.Diagnostics;
using Security.Catalogs.Abstract;
using Security.Interfaces.Catalogs;

namespace Security.Catalogs.Implementation.Compact
{
	internal abstract class CompactCatalog00 : Catalog
	{
		protected abstract class CatalogState
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}

		/// <summary>
		/// Base for the states that hold a stream, which are first loading and saving. The stream
		/// is fixed when the state is created.
		/// </summary>
		protected abstract class CompactOpen : CatalogState
		{
			public Stream Stream { get; }

			public CompactOpen(Stream s)
			{
				Stream = s;
			}
		}

		protected class CatalogEmpty : CatalogState
		{
		}

		protected class CatalogIdle : CatalogState
		{
		}

		protected class CatalogModified : CatalogState
		{
		}

		protected class CompactOpening : CatalogState
		{
		}

		/// <summary>
		/// Keeps the exception that put the catalog into this state.
		/// </summary>
		protected class CatalogFailed : CatalogState
		{
			public readonly Exception Error;

			public CatalogFailed(Exception ex)
			{
				Error = ex;
			}
		}

		protected class CompactFirstLoading : CompactOpen
		{
			public CompactFirstLoading(Stream s)
				: base(s)
			{
			}
		}

		protected class CompactSave : CompactOpen
		{
			public CompactSave(Stream s)
				: base(s)
			{
			}
		}

		protected abstract class CatalogEvent
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}

		protected abstract class CatalogWaitableEvent : WaitableEvent
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}

		/// <summary>
		/// Results is filled in by whoever handles the event, and the caller reads it after the
		/// wait.
		/// </summary>
		protected class ReadEvent : CatalogWaitableEvent
		{
			public IEnumerable<CatalogKeyRecord> Results;
		}

		protected class UpdateEvent : CatalogWaitableEvent
		{
			public CatalogKeyRecord Argument;

			public UpdateEvent(CatalogKeyRecord argument)
			{
				Argument = argument;
			}
		}

		protected class DeleteEvent : CatalogWaitableEvent
		{
			public readonly byte[] KeyID;

			/// <summary>
			/// Set by the handler to report whether a record with KeyID existed and was removed.
			/// </summary>
			public bool WasRemoved;

			public DeleteEvent(byte[] keyid)
			{
				KeyID = keyid;
			}
		}

		protected class CommitEvent : CatalogWaitableEvent
		{
		}

		protected class LoadCompleteEvent : CatalogEvent
		{
			public Exception Error;

			public LoadCompleteEvent(Exception error)
			{
				Error = error;
			}
		}

		protected class SaveCompleteEvent : CatalogEvent
		{
			public Exception Error;

			public SaveCompleteEvent(Exception error)
			{
				Error = error;
			}
		}

		/// <summary>
		/// writing selects whether the stream is opened for writing or for reading only.
		/// </summary>
		protected abstract Stream OpenStream(bool writing);

		protected abstract void CloseStream();

		protected abstract void LoadProtected(Stream stream);

		protected abstract void SaveProtected(Stream stream);

		/// <summary>
		/// Both flags are constant false, so any trace gated on them stays off.
		/// </summary>
		protected bool ShowState => false;

		protected bool ShowEvents => false;

		protected CompactCatalog00()
		{
		}
	}
}
