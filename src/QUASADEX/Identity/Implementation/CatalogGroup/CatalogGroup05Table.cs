/*
 * Exposes the group's membership table and turns table changes into the Modified flag of the Ready
 * state, which commit and refresh check to decide whether to publish. A read from outside event
 * processing returns the Ready table directly. Otherwise it queues a GetTableEvent and waits until
 * the state machine supplies the table or an error.
 */
using System;

using Common;
using QUASADEX.Commands.Catalog;

using QUASADEX.Identity.Abstract;

using QUASADEX.Converter;
using QUASADEX.Interfaces;

namespace QUASADEX.Identity.Implementation.CatalogGroup
{
    internal abstract class CatalogGroup05Table : CatalogGroup03Publication
    {
        protected sealed override IMembershipTable Table => GetMembershipTable();

        protected CatalogGroup05Table(IExecutionTarget et) : base(et)
        {
            ResetTable();
            AddHandler<TableModifiedEvent>(ProcessTableModified);
        }

        /// <summary>
        /// A change reported outside Ready goes to ReportUnhandledEvent and sets no flag.
        /// </summary>
        private void ProcessTableModified(TableModifiedEvent e)
        {
            switch (State)
            {
                case Ready r:
                    r.Modified = true;
                    break;

                default:
                    ReportUnhandledEvent(e);
                    break;
            }
        }

        private void ResetTable()
        {
        }

        /// <summary>
        /// Throws when called from inside event processing, because the non-Ready path waits on an
        /// event that the machine itself has to handle.
        /// </summary>
        private IMembershipTable GetMembershipTable()
        {
            if (IsProcessing)
            {
                throw new InvalidOperationException($"R3185-06: DO NOT GetMembershipTable!?");
            }

            switch (State)
            {
                case Ready r: return r.Table;

                default: return QueueEvent(new GetTableEvent()).WaitAndValidate().Result;
            }
        }
        protected override void OnTableModified()
        {
            base.OnTableModified();
            // Queued rather than set directly, so the flag is changed by a handler on the event
            // machine.
            QueueEvent(new TableModifiedEvent());
        }
    }
}
