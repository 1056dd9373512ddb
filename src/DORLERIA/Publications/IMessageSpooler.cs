/*
 * Disposable message spooler contract: it fetches channel status, reads messages or a single
 * message by pid, and clears. It also saves, or saves to a given stream, and supports asynchronous
 * disposal.
 */
using System;
using System.Threading.Tasks;

using DORLERIA.Publications.Data;

namespace DORLERIA.Publications
{
    public interface IMessageSpooler : IDisposable
    {
        Task<ChannelStatus> Fetch(ChannelParameters p = null);
        Task<MessageResultCollection> Read(MessageReadingParameters parameters = null);
        Task<MessageResult> GetMessage(string pid);
        Task Clear();
        Task DisposeAsync();
        Task Save();
        void SaveTo(System.IO.Stream destination);
    }
}
