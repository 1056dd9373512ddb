/*
 * Wraps a generic event state machine so derived catalogs drive it through a few protected
 * members. The machine starts in CatalogEmpty; QueueEvent hands an event to it and returns the
 * same object, so a caller keeps the waitable event it queued, and AddHandler registers the
 * handler for one event type. After each state change the machine logs when the debug flags allow
 * and then calls OnStateChanged, the hook through which CompactCatalog02Records opens and closes
 * streams and completes waiting requests.
 */
using Common;
using Exception = System.Exception;
using IComparer = System.Collections.IComparer;
using StringComparer = System.StringComparer;
using System;
using System.Collections.Generic;
using static Security.Catalogs.Implementation.Compact.CompactCatalog00;

namespace Security.Catalogs.Implementation.Compact
{
    // CompactCatalog0{CatalogState...}: - state machines

    internal abstract class CompactCatalog01State : CompactCatalog00
    {
        /// <summary>
        /// Created in the constructor with this instance as parent, so handlers and the
        /// state-change hook reach the derived catalog.
        /// </summary>
        private readonly Machine _machine;

        private class Machine : EventStateMachine<object, CatalogState>
        {
            private readonly CompactCatalog01State _parent;

            public Machine(CompactCatalog01State parent)
                : base(new CatalogEmpty())
            {
                this._parent = parent;
            }

            protected override void OnAfterEventProcess(object e)
            {
                base.OnAfterEventProcess(e);
                if (this._parent.ShowEvents) Log.Debug("[{0,-30}] state [{1,-30}] ----- [{2}]", this._parent, this.State, e);
            }

            protected override void OnAfterStateChange(CatalogState sold, CatalogState snew)
            {
                base.OnAfterStateChange(sold, snew);
                if (this._parent.ShowEvents || this._parent.ShowState) Log.Pimp("[{0,-30}] state [{1,-30}] ====> [{2}]", this._parent, sold, snew);
                this._parent.OnStateChanged(sold, snew);
            }
        } // Machine

        protected virtual void OnStateChanged(CatalogState sold, CatalogState snew)
        {
        }

        protected T QueueEvent<T>(T e)
        {
            this._machine.QueueEvent(e);
            return e;
        }

        protected void AddHandler<T>(Action<T> a)
        {
            this._machine.AddHandler<T>(a);
        }

        protected CatalogState State
        {
            get { return this._machine.State; }
        }

        protected void SetState(CatalogState snew)
        {
            _machine.SetState(snew);
        }

        public CompactCatalog01State()
        {
            this._machine = new Machine(this);
        }

        /// <summary>
        /// Only logs a warning with the event and current state; the event is neither completed nor
        /// queued again here.
        /// </summary>
        protected void ReportUnhandledEvent(object e)
        {
            Log.Warning("E3506-10: [{0}] unhandled event [{1}] in state [{2}].", this, e, this.State);
        }
    }

}
