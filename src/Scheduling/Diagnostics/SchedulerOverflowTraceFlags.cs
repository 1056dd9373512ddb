/*
 * Empty type whose enabled class trace turns on scheduler queue overflow logging.
 */
namespace Scheduling.Diagnostics
{
    public class SchedulerOverflowTraceFlags
    {
    }
}
