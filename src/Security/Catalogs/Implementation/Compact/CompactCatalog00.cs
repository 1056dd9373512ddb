/*
 * Declares the parts of the compact catalog's state machine: four abstract stream hooks a concrete
 * catalog implements, the state classes and the event classes. States holding an open stream
 * derive from CompactOpen, so one type check tells whether a stream is open; CompactFirstLoading
 * carries the read stream and CompactSave the write stream. Caller requests (read, update, delete,
 * commit) are waitable events completed later with a result or an exception, while load and save
 * completion are plain events carrying any error from the background work. Each state and event
 * prints as its type name, which feeds logs and error messages.
 */
using Common;
using Security.Interfaces.Catalogs;
using System;
using System.Collections.Generic;
using System.IO;

namespace Security.Catalogs.Implementation.Compact
{
    internal abstract class CompactCatalog00 : Abstract.Catalog
    {
        /// <summary>
        /// CompactCatalog02Records passes false when starting the first load and true when starting
        /// a save; the returned stream is kept in the open state.
        /// </summary>
        protected abstract Stream OpenStream(bool writing);
        /// <summary>
        /// Called when the machine moves from a CompactOpen state to a state that is not
        /// CompactOpen.
        /// </summary>
        protected abstract void CloseStream();
        /// <summary>
        /// Runs on a background task; an exception it throws becomes the error of a
        /// LoadCompleteEvent.
        /// </summary>
        protected abstract void LoadProtected(Stream stream);
        protected abstract void SaveProtected(Stream stream);

        protected abstract class CatalogState
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        }

        protected abstract class CompactOpen : CatalogState
        {
            public Stream Stream { get; }

            public CompactOpen(Stream s)
            {
                this.Stream = s;
            }
        } // CompactOpen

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

        protected class CatalogFailed : CatalogState
        {
            public readonly Exception Error;
            public CatalogFailed(Exception ex)
            {
                this.Error = ex;
            }
        }

        protected class CompactFirstLoading : CompactOpen
        {
            public CompactFirstLoading(Stream s)
                : base(s)
            {
            }
        } // CompactFirstLoading

        protected class CompactSave : CompactOpen
        {
            public CompactSave(Stream s)
                : base(s)
            {
            }
        } // CompactSave

        protected abstract class CatalogEvent
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        } // CatalogEvent

        protected abstract class CatalogWaitableEvent : WaitableEvent
        {
            public override string ToString()
            {
                return this.GetType().Name;
            }
        } // CatalogWaitableEvent

        protected class ReadEvent : CatalogWaitableEvent
        {
            /// <summary>
            /// Filled, when the catalog turns idle, with a list copy of the records' values.
            /// </summary>
            public IEnumerable<CatalogKeyRecord> Results;
        } // ReadEvent

        protected class UpdateEvent : CatalogWaitableEvent
        {
            public CatalogKeyRecord Argument;
            public UpdateEvent(CatalogKeyRecord argument)
            {
                this.Argument = argument;
            }
        } // UpdateEvent

        protected class DeleteEvent : CatalogWaitableEvent
        {
            public readonly byte[] KeyID;
            /// <summary>
            /// Receives SortedList.Remove's result, so it is false when no record had this key.
            /// </summary>
            public bool WasRemoved;
            public DeleteEvent(byte[] keyid)
            {
                this.KeyID = keyid;
            }
        } // DeleteEvent

        protected class CommitEvent : CatalogWaitableEvent
        {
        } // CommitEvent

        protected class LoadCompleteEvent : CatalogEvent
        {
            public Exception Error;
            public LoadCompleteEvent(Exception error)
            {
                this.Error = error;
            }
        }

        protected class SaveCompleteEvent : CatalogEvent
        {
            public Exception Error;
            public SaveCompleteEvent(Exception error)
            {
                this.Error = error;
            }
        }

        protected bool ShowState
        {
            get
            {
                // Both flags are constant false, which keeps the state-machine logging in
                // CompactCatalog01State silent.
                return false;
            }
        }

        protected bool ShowEvents
        {
            get
            {
                return false;
            }
        }
    } // CompactCatalog00
}
