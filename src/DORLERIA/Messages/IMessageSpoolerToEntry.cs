/*
 * Spooler-side operations over a MessageChannelEntry: applying a publication search result to
 * yield message results, queuing waitable events, marking an entry modified, and resolving
 * certificates.
 */
using System.Threading.Tasks;

using DORLERIA.Publications;
using DORLERIA.Publications.Data;
using DORLERIA.Security;

namespace DORLERIA.Messages
{
    interface IMessageSpoolerToEntry
    {
        Task<MessageResult[]> ApplySearchResult(
            MessageChannelEntry entry,
            PublicationSearchResult result
            );
        void QueueEvent(Common.WaitableEvent e);
        void SetModified(MessageChannelEntry entry);
        ICertificateResolver Resolver { get; }
    }
}
