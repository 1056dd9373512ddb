/*
 * Gives an operation a journal: either its own OperationJournalWriter or a nested element inside a
 * parent's journal. CreateJournal opens the journal once and returns the same writer on repeat
 * calls while it is open. EndJournal closes it, disposing an owned writer or ending the element in
 * the parent. An owned writer's disposing event clears both references, so a later CreateJournal
 * starts a fresh writer. Calls must pair up, CreateJournal before any use of Journal and
 * EndJournal afterwards, because Journal stays null until then when no parent was given.
 */
using QUASADEX.Interfaces;
using System;
using System.Linq;
using System.Threading;
using Common;
using QUASADEX.Logging;


namespace QUASADEX.Operations
{
    /// <summary>
    /// Automatically creates a journal for the object to write status messages into.
    /// Furthermore if a journal is passed to the constructor from the parent object,
    /// then this object will write to the parent journal instead of creating a new journal.
    /// </summary>
    public abstract class JournaledOperation : CommandOperationBase
    {
        /// <summary>
        /// The writer currently in use: either the parent's journal or the owned writer.
        /// </summary>
        private OperationJournalWriter                                          _current;
        private OperationJournalWriter                                          _own;
        private bool                                                            _isopen;
        int                                                                     _index;
        static int                                                              _indexseed;

        protected OperationJournalWriter                                        Journal => _current;
        public    bool                                                          IsOwnJournal => _own != null;

        protected JournaledOperation ()
        {
            // Process-wide counter, incremented atomically, so each instance gets a distinct
            // number for ToString; for example, the third instance created ends with "(3)".
            _index = Interlocked.Increment ( ref _indexseed );
        }

        protected JournaledOperation ( OperationJournalWriter parentjournal ) : this()
        {
            // Keeping a parent here leaves _own null, so IsOwnJournal is false and the parent is
            // never disposed by this object.
            _current = parentjournal;
        }

        public override string ToString () => GetType().Name.TrimSuffix("Operation") + $"({_index})";

        protected OperationJournalWriter CreateJournal(string optag = null)
        {
            if (!_isopen)
            {
                optag = optag ?? GetType().Name;

                if (_current == null)
                {
                    // The new writer's root element is named optag, which defaults to the runtime
                    // type name.
                    _current = _own = new OperationJournalWriter(optag, EC);
                    _own.OnDisposing += JournalWriterDisposing;
                }
                else
                {
                    if (_own == null)
                    {
                        // With a parent journal, a child element is opened inside it instead, and
                        // EndJournal closes that element with End.
                        _current.Start(optag);
                    }
                }

                _isopen = true;
            }
           
            return _current;
        }

        protected void EndJournal()
        {
            if (_isopen)
            {
                if (_own != null)
                {
                    // Disposing closes every open element and raises OnDisposing, which clears
                    // _current and _own through JournalWriterDisposing.
                    _own.Dispose();
                }
                else
                {
                    _current.End();
                }

                _isopen = false;
            }
        }

        protected void EndJournal(ILogMessageTemplate log, bool forcelog)
        {
            if (_isopen)
            {
                // Only an owned journal's full text is logged, and only when forcelog is set.
                // GetText closes open elements before the text is read.
                if ( IsOwnJournal & forcelog )
                    log.WithData ( Journal.GetText() ).Submit();

                EndJournal();
            }
        }

        void JournalWriterDisposing(object sender, EventArgs e)
        {
            _current = _own = null;
        }
    }
}
