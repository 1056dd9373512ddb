/*
 * Carries one client status report, a status code and a session state string, for handlers of the
 * ClientStatusEventHandler delegate.
 */
using System;

namespace DORLERIA.Collections.Abstract
{
    public class ClientStatusEventArgs : EventArgs
    {
        public ClientStatusCode StatusCode;
        public string SessionState;
    }

    public enum ClientStatusCode
    {
        Unspecified = 0,
        ClientConnected = 1,
        ClientTerminates = 2,
        NotOperational = 3,
    }

    public delegate void ClientStatusEventHandler(object sender, ClientStatusEventArgs args);
}
