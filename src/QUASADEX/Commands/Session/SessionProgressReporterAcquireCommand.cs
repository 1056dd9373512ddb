/*
 * Session command with no fields for acquiring a progress reporter.
 */
using DORLERIA;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    public class SessionProgressReporterAcquireCommand : SessionCommand
    {
    }
}
