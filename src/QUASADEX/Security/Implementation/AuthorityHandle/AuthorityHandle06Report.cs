/*
 * Keeps an ordered list of logs with no duplicates and fans reports and certificate queries out to
 * them. AddAuthorityLog is called from outside event processing. It queues an AddAuthorityLogEvent
 * and blocks until the handler has attached the log. Reports and queries then visit the logs in
 * the order they were attached.
 */
namespace QUASADEX.Security.Implementation.AuthorityHandle
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using QUASADEX.Commands.Catalog;
    using QUASADEX.Commands.Security.Report;
    using QUASADEX.Commands.Storage;
    using QUASADEX.Exceptions;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using QUASADEX.Interfaces.Converter;
    using Common;
    using QUASADEX.StereoTypes.Trust;

    /// <summary>
    /// Defines an intermediate authority implementation that forwards reports to its logs.
    /// </summary>
    internal abstract class AuthorityHandle06Report :
      AuthorityHandle05Issuer
    {
        /// <summary>
        /// Used as a membership test so a log is never attached twice; _orderedlogs holds the same
        /// logs in the order they were attached.
        /// </summary>
        private readonly HashSet<IAuthorityLogHandle> _alreadylogs;
        private readonly List<IAuthorityLogHandle> _orderedlogs;

        // Construction        
        protected AuthorityHandle06Report(
            IExecutionTarget et
            )
          : base(et)
        {
            _alreadylogs = new HashSet<IAuthorityLogHandle>();
            _orderedlogs = new List<IAuthorityLogHandle>();
            AddHandler<AddAuthorityLogEvent>(ProcessAddAuthorityLog);
        }

        // State Input Handlers
        public override void AddAuthorityLog(IAuthorityLogHandle argument)
        {
            // Throws if called inside event processing, because the call then waits on an event
            // that the machine itself must handle.
            ValidateEventProcessing(false);
            QueueEvent(new AddAuthorityLogEvent(argument)).Wait().ValidateSuccess();
        }

        /// <summary>
        /// Handles the <see cref="ReportEvent"/>.
        /// </summary>
        /// <param name="e">The provided event.</param>
        protected override void ProcessReport(
            ReportEvent e
            )
        {
            // Every attached log receives the same report in attachment order; an exception thrown
            // by a log is not caught here.
            foreach (var each in _orderedlogs)
            {
                each.Report(this, e.Report);
            }
        }

        protected override void ProcessCertificateQuery(CertificateQueryEvent e)
        {
            Exception error = null;
            List<object> list = new List<object>();
            try
            {
                // Only logs that also implement IAuthorityLogQuery contribute. Their results are
                // concatenated in log order, and when no log is queryable the result is an empty
                // array.
                foreach (var each in _orderedlogs.OfType<IAuthorityLogQuery>())
                {
                    list.AddRange(each.Query(this, e.SearchArgument));
                }
                e.Results = list.ToArray();
            }
            catch (Exception except)
            {
                error = except;
            }
            // Completes the waiter even on failure; when a query throws, Results is left unset.
            e.Complete(error);
        }

        /// <summary>
        /// Attaches the argument as a log for the authority.
        /// </summary>
        private void ProcessAddAuthorityLog(AddAuthorityLogEvent e)
        {
            Exception error = null;
            var arg = e.Argument;
            try
            {
                // HashSet.Add returns false for a log that is already attached. A repeated add
                // therefore succeeds without attaching the log again or sending a second start
                // report.
                if (_alreadylogs.Add(arg))
                {
                    _orderedlogs.Add(arg);
                    // If the start report throws, the log stays attached and the error is passed
                    // back to AddAuthorityLog through Complete.
                    arg.Report(this, new AuthorityStartReport());
                }
            }
            catch (Exception except)
            {
                error = except;
            }
            e.Complete(error);
        }

        private class AddAuthorityLogEvent : AuthorityWaitableEvent
        {
            public readonly IAuthorityLogHandle Argument;
            public AddAuthorityLogEvent(IAuthorityLogHandle argument)
            {
                Argument = argument;
            }
        }
    }
}
