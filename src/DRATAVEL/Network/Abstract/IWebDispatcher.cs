using DORLERIA.Streams.Abstract;
using DRATAVEL.Data;
using DRATAVEL.Jobs;
using DRATAVEL.Publisher;
using DRATAVEL.Security;
using System;
using System.Collections.Generic;
using System.Data;
using System.Security.Cryptography.X509Certificates;

namespace DRATAVEL.Network.Abstract
{
    /// <summary>
    /// The repository's request dispatcher as the web server, the CRRP server, jobs and tasks use
    /// it: it runs each web call and hands out the repository's database, stream store,
    /// notifications and publisher.
    /// </summary>
    public interface IWebDispatcher : ICubeRepositoryDispatcher
    {
        DRATAVELWebConfiguration Configuration { get; }

        DRATAVELWebServer Server { get; }

        CUBE4453JobManager JobManager { get; }

        ILocalStreamRepository LSR { get; }

        INotificationManager Notifications { get; }

        /// <summary>
        /// Null when no publisher plug-in is installed.
        /// </summary>
        ICUBE4981PublisherService Publisher { get; }

        void Initialize();

        /// <summary>
        /// Registers a server that shares this dispatcher; it then appears in Servers.
        /// </summary>
        void RegisterServer(ICubeRepositoryServer server);

        void SetSupervisorAccess(IEnumerable<string> names);

        bool CheckClientCertificate(X509Certificate2 certificate);

        /// <summary>
        /// The database accessor acting for <paramref name="ticket"/>; a null ticket acts for the
        /// repository itself.
        /// </summary>
        IDRATAVELDA GetDatabaseAccessor(IAuthorizationTicket ticket = null);

        IDbConnection GetConnection();

        IAsyncResult BeginRequest(WebCallContext context);

        void EndRequest(IAsyncResult result);
    }
}
