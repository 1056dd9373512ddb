/*
 * Lets synchronizers report that they are stopping and queue events on their hosting namespace.
 */
namespace DORLERIA.Interfaces
{
    using DORLERIA.Namespaces;

    public interface ISynchronizerHost
    {
        void ReportSynchronizerStopping(ISynchronizer argument);
        void QueueEvent(SynchronizerHostEvent e);
    }
}
