/*
 * Adds attribute handling to the namespace layer chain. Incoming AttributeInsertEvent items are
 * handled according to the current state. An insert in the Initial state moves the namespace to
 * Loading. While Loading, events are parked in a waitable queue. In Ready they are applied at
 * once. When the state changes to one implementing IAcceptAttributes, the parked events are
 * requeued onto the event queue. Attribute changes during writes raise the AttributeSet or
 * AttributeDeleted events.
 */
using DORLERIA.Changes;
using DORLERIA.Diagnostics;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DORLERIA.Namespaces.Implementation
{
    public abstract class Namespace04Attributes : Namespace03ChangeSets
    {
        /// <summary>
        /// Holds events that arrive while Loading; they are completed only after being requeued and
        /// processed again.
        /// </summary>
        private readonly Common.WaitableEventQueue<AttributeInsertEvent> _pendingevents = new Common.WaitableEventQueue<AttributeInsertEvent>();
        public event NamespaceEventHandler AttributeSet;
        public event NamespaceEventHandler AttributeDeleted;

        public Namespace04Attributes()
        {
            AddHandler<AttributeInsertEvent>(ProcessAttributeInsert);
        }

        protected override void OnStateChanged(StateBase sold, StateBase snew)
        {
            base.OnStateChanged(sold, snew);
            // Each parked event goes back through QueueEvent, so ProcessAttributeInsert handles it
            // again under the new state.
            if (snew is IAcceptAttributes)
            {
                _pendingevents.Requeue(e => QueueEvent(e));
            }
        }

        //============================================================================
        private void ProcessAttributeInsert(AttributeInsertEvent e)
        {
            Exception ex = null;
            // Marks an event that was parked, which must not be completed yet because it has not
            // been applied.
            bool async = false;
            try
            {
                // The first insert starts loading and then falls into the Loading branch, so this
                // same event is queued.
                if (State is Initial)
                {
                    SetState(new Loading());
                }

                if (State is Loading)
                {
                    _pendingevents.Enqueue(e);
                    async = true;
                }
                else if (State is Ready)
                {
                    OnApplyAttributeInsert(e);
                }
                else
                {
                    throw new InvalidOperationException($"E3584-06: namespace [{this}] attribute not applicable in state [{State}].");
                }
            }
            catch (Exception caught)
            {
                // Failures are logged and passed to Complete rather than rethrown, so whoever
                // waits on the event receives the exception.
                Warning($"W3584-20: namespace [{this}] attribute event was not processed.", caught);
                ex = caught;
            }

            if (!async)
            {
                e.Complete(ex);
            }
        }

        protected void TriggerAttributeInsert(IEnumerable<string> path, Change c)
        {
            var ea = CreateAttributeEventArgs(NamespaceEventCode.AttributeSet, path, c);
            OnAttributeInsert(ea);
            AttributeSet?.Invoke(this, ea);
        }

        protected void TriggerAttributeDelete(IEnumerable<string> path, Change c)
        {
            var ea = CreateAttributeEventArgs(NamespaceEventCode.AttributeDelete, path, c);
            OnAttributeInsert(ea);
            AttributeDeleted?.Invoke(this, ea);
        }

        private NamespaceEventArgs CreateAttributeEventArgs(NamespaceEventCode code, IEnumerable<string> path, Change c)
        {
            var attr = AttributeName.FromPathName(path);
            // For path ["d","f","attr"], the event path becomes ["d","f"], while the attribute
            // name is taken from the full path.
            path = path.Reverse().Skip(1).Reverse();  // drop attribute name from containing path
            return new NamespaceEventArgs(code, path, c, attr);
        }
    }
}
