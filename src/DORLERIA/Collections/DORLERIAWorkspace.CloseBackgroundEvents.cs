/*
 * Runs the close sequence and the events that drive it on the workspace's background event queue.
 * A CloseEvent is a waitable task that callers hold until closing ends. It waits in the close
 * waiter queue, or in the dispose waiter queue once disposal has started. CloseWork runs off the
 * event thread: it notifies WorkspaceClosed listeners, closes extensions, waits for the inventory
 * to close, and then queues a CloseCompleteEvent. That event carries any error, so the rest of the
 * state change happens back on the event thread. Listener registration and notification share one
 * private lock.
 */
using System;
using Common;


using Common.Stateful;

using DORLERIA.Collections;
using DORLERIA.Collections.Abstract;
using DORLERIA.Security;
using DORLERIA.Streams;
using DORLERIA.Messages;
using DORLERIA.Publications;
using DORLERIA.Collections.Inventory;
using DORLERIA.Extensions;

namespace DORLERIA.Collections
{
    public partial class DORLERIAWorkspace
    {
        /// <summary>
        /// Carries no data; its int task is what Close callers await, and it is completed either at
        /// once or later through a waiter queue.
        /// </summary>
        protected class CloseEvent : WaitableEventTaskBase<int>
        {
            public CloseEvent()
            {
            }
        }

        /// <summary>
        /// Queued by CloseWork once extensions and inventory are closed; Error holds the pruned
        /// failure of the later step that threw, or null.
        /// </summary>
        protected class CloseCompleteEvent : EventBase
        {
            public Exception Error { get; }

            public CloseCompleteEvent(Exception error)
            {
                this.Error = error;
            }
        }

        /// <summary>
        /// Queued by SetInventoryMounted so that inventory readiness is handled on the event
        /// thread.
        /// </summary>
        protected class InventoryReadyEvent : EventBase
        {
            public ICollectionManagerEntry Entry { get; }

            public InventoryReadyEvent(ICollectionManagerEntry entry)
            {
                this.Entry = entry;
            }
        }


        /// <summary>
        /// Enqueue a close event.
        /// </summary>
        /// <returns>True if the event was queued to complete when close has completed.</returns>
        private bool EnqueueClose(CloseEvent e)
        {
            bool result = false;
            // After Dispose has set WasDisposed, the event waits with the dispose waiters instead
            // of the close waiters; a false result makes ProcessClose complete the event itself.
            if (WasDisposed)
            {
                result = _disposewaiters.Enqueue(e);
            }
            else
            {
                result = _closewaiters.Enqueue(e);
            }
            return result;
        }

        /// <summary>
        /// Close the workspace.
        /// </summary>
        private void CloseWork()
        {
            // Each step has its own try, so a failing listener does not stop extensions and
            // inventory from closing; if both throw, the second error replaces the first.
            Exception error = null;
            try
            {
                TriggerWorkspaceClosed();
            }
            catch (Exception failed)
            {
                error = failed.PruneToSignificant();
            }
            try
            {
                CloseExtensions();
                // Blocks this dedicated thread until the inventory finishes closing;
                // CloseInventory logs and swallows its own failures.
                CloseInventory().Wait();
            }
            catch (Exception failed)
            {
                error = failed.PruneToSignificant();
            }
            // Hands the finish back to the event queue so that ProcessCloseComplete performs the
            // state change.
            QueueEvent(new CloseCompleteEvent(error));
        }


        private object _privatelock = new object();
        private EventHandler _closed;

        /// <summary>
        /// Register a handler to inform when workspace is closed.
        /// </summary>
        /// <param name="handler"></param>
        /// <param name="add"></param>
        private void RegisterClosingListener(EventHandler handler, bool add)
        {
            lock (_privatelock)
            {
                if (add)
                {
                    _closed += handler;
                }
                else
                {
                    _closed -= handler;
                }
            }
        }

        /// <summary>
        /// Called early in close process but before any 
        /// closing work is completed.
        /// Do final cleanup before shutdown.
        /// </summary>
        private void TriggerWorkspaceClosed()
        {
            EventHandler duplicate;
            lock(_privatelock)
            {
                // Copies the delegate under the lock and invokes it outside, so handlers may add
                // or remove listeners without deadlocking; the event args passed are null.
                duplicate = _closed;
            }
            if (duplicate != null) duplicate(this, null);
        }

        /// <summary>
        /// Register workspace closing listener.
        /// </summary>
        public event EventHandler WorkspaceClosed
        {
            add { RegisterClosingListener(value, true); }
            remove { RegisterClosingListener(value, false); }
        }
    }
}
