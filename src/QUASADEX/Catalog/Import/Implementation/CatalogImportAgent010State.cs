/*
 * Adds the event-driven state machine to the import agent. A private Machine starts in Initial,
 * dispatches queued events to the handlers registered by type, and logs events and transitions
 * when the matching trace switches are on. It forwards state changes and processing completion
 * back to the agent. The constructor registers handlers for selection, input, content,
 * publication, conclusion and the two error events, and derived classes can add more through
 * AddHandler.
 */
using DORLERIA.Namespaces;

using QUASADEX.Converter;
using QUASADEX.Diagnostics;
using QUASADEX.Catalog.Import.Data;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Publication;
using QUASADEX.Interfaces;

using Common;

using System;


namespace QUASADEX.Catalog.Import.Implementation
{
    using IMPORT_VERSION    = CatalogImportAgent000Abstract;

    internal abstract class CatalogImportAgent010State : IMPORT_VERSION
    {
        protected StateBase State
        {
            get
            {
                return _machine.State;
            }
        }

        protected void SetState(StateBase snew)
        {
            _machine.SetState(snew);
        }
        /// <summary>
        /// Returns the event it was given, so a caller can queue an event and keep a reference to
        /// it in one expression.
        /// </summary>
        protected T QueueEvent<T>(T e)
        {
            _machine.QueueEvent(e);
            return e;
        }
        protected void AddHandler<T>(Action<T> a)
        {
            _machine.AddHandler<T>(a);
        }
        private class Machine : EventStateMachine<object, StateBase>
        {
            private readonly CatalogImportAgent010State _parent;

            public Machine(CatalogImportAgent010State parent) : base(new Initial())
            {
                _parent = parent;
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);

                if (_parent.ShowEvents)
                    Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}]", _parent, State, e);
            }
            protected override void OnAfterStateChange(StateBase sold, StateBase snew)
            {
                base.OnAfterStateChange(sold, snew);

                if(_parent.ShowEvents || _parent.ShowState)
                    Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}]", _parent, sold, snew);

                // Runs after the trace line, so the logged transition comes before anything that
                // OnStateChanged does.
                _parent.OnStateChanged(sold, snew);
            }

            protected override void OnProcessingCompleted()
            {
                _parent.OnProcessingCompleted();
            }
        }

        protected virtual void OnStateChanged(StateBase sold, StateBase snew)
        {
        }
        protected CatalogImportAgent010State()
        {
            // The machine must exist before the AddHandler calls below, because they all delegate
            // to it.
            _machine = new Machine(this);

            AddHandler<SelectActionEvent>(ProcessSelectAction);

            AddHandler<InputNodeEvent>(ProcessImportNode);
            AddHandler<InputFileEvent>(ProcessInputFile);
            AddHandler<ImportContentEvent>(ProcessImportContent);
            AddHandler<ImportPublicationEvent>(ProcessImportPublication);

            AddHandler<ConcludeEvent>(ProcessConclude);

            AddHandler<ImportErrorEvent>(ProcessImportError);
            AddHandler<WriteErrorEvent>(ProcessWriteError);
        }

        private void ProcessWriteError(WriteErrorEvent e)
        {
            Log.Error("[{0}] error while writing [{1}]:\n{2}", this, e.Previous, e.Error.ToSummaryString());
        }

        private void ProcessImportError(ImportErrorEvent e)
        {
            // The null-conditional lets an import error that has no exception still be logged.
            Log.Error("E2227-04: [{0}] error while importing [{1}]:\n{2}", 
                this, e.Previous, e.Error?.ToSummaryString());
        }

        protected void ReportUnhandledEvent(Object e)
        {
            Log.Warning("[{0}] unhandled event [{1}] in state [{2}].", this, e, State);
        }
        protected void ValidateEventProcessing(bool inside)
        {
            // Throws when the caller is on the wrong side of event processing: inside set to true
            // requires a handler to be running, and false requires that none is.
            if (_machine.IsProcessing != inside)
                throw new InvalidOperationException("E2170-12: [" + this + "] must" + (inside ? "" : " not") + " be in event-processing.");
        }

        private readonly Machine _machine;
    }
}
