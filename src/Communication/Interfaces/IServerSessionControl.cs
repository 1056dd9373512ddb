/*
 * Enumerates a server's sessions, typed only as object, for callers.
 */
using System;
using System.Collections.Generic;

namespace Communication.Interfaces
{
    public interface IServerSessionControl
    {
        IEnumerable<Object> GetSessions();
    }
}
