using DORLERIA.Streams.Abstract;

using DRATAVEL.Security;

namespace DRATAVEL.Network.Abstract
{
    /// <summary>
    /// What a repository function needs for one call: the caller's ticket, the database, the
    /// local stream repository, the notifications and the dispatcher it came through.
    /// </summary>
    public interface IFunctionCallContext
    {
        IDRATAVELDA DA { get; }

        ILocalStreamRepository LSR { get; }

        IAuthorizationTicket Ticket { get; }

        INotificationManager Notifications { get; }

        /// <summary>
        /// The host context of the call, or null.
        /// </summary>
        object HC { get; }

        IWebDispatcher Dispatcher { get; }

        ICubeRepositoryDispatcher DispatcherR { get; }

        object ConsensusNode { get; }
    }
}
