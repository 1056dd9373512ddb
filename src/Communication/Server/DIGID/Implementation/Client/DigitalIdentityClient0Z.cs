/*
 * Writes summary log lines on state changes, after the inherited state-change handling has run.
 * Entering Accepted logs a verbose line with the hosted identity and code; entering
 * AccountNotAvailable logs a warning with the error summary. Both lines are written only when
 * ShowSummary is set, and other states log nothing.
 */
using QUASADEX;
using Common;
using Communication.Server.DIGID.Diagnostics;

namespace Communication.Server.DIGID.Implementation.Client
{
    /// <summary>
    /// Final layer: writes summary log lines when a client is accepted or refused.
    /// </summary>
    internal abstract class DigitalIdentityClient0Z : DigitalIdentityClient09Token
    {
        // initialization

        protected DigitalIdentityClient0Z(IExecutionTarget et) : base(et)
        {
            return;
        }

        // event processing

        protected override void OnStateChanged(DigitalIdentityClient00Abstract.StateBase sold, DigitalIdentityClient00Abstract.StateBase snew)
        {
            // Calling the base first keeps the inherited reactions to each change, so logging is
            // added on top of them rather than replacing them.
            base.OnStateChanged(sold, snew);

            if (snew is DigitalIdentityClient00Abstract.Accepted aa)
            {
                if (ShowSummary)
                {
                    // Accepted is entered with the principal from the hosted identity event, shown
                    // here as HostedIdentity.
                    LogMessageExtensions.WithHeader(Log.CreateDebug().WithSeverity(LogSeverity.Verbose), "{0}", "M2705-12: DIGID client [" + aa.HostedIdentity + "] accepted (" + aa.Code + ").").Submit();
                }
            }
            else if (snew is DigitalIdentityClient00Abstract.AccountNotAvailable na)
            {
                if (ShowSummary)
                {
                    // Assumes AccountNotAvailable always carries an error event with a non-null
                    // Error.
                    LogMessageExtensions.WithHeader(Log.CreateDebug().WithSeverity(LogSeverity.Warning), "{0}", "M2705-13: DIGID client was NOT accepted (" + na.Code + "):\n" + na.E.Error.ToSummaryString()).Submit();
                }
            }

            return;
        }
    }
}
