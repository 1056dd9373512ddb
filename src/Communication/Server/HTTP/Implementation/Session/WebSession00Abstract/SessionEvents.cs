using System;
using Common;
using Communication.Interfaces;

namespace Communication.Server.HTTP.Implementation.Session.WebSession00Abstract
{
    /// <summary>
    /// Events processed by a web session; a caller may wait on any of them.
    /// </summary>
    public abstract class SessionEvent : WaitableEvent { }

    public class ErrorEvent : SessionEvent
    {
        public new readonly Exception Error;
        public ErrorEvent(Exception error) { Error = error; }
    }

    public class UpgradeEvent : SessionEvent
    {
        public readonly string UPN;
        public readonly object Authentication;
        public UpgradeEvent(string upn, object authentication) { UPN = upn; Authentication = authentication; }
    }

    /// <summary>
    /// Result of installing credentials: the authentication data, or the error.
    /// </summary>
    public class UpgradeCompleteEvent : SessionEvent
    {
        public readonly SessionAuthenticationData SAD;
        public new readonly Exception Error;
        public UpgradeCompleteEvent(SessionAuthenticationData sad, Exception error) { SAD = sad; Error = error; }
    }

    public class DowngradeEvent : SessionEvent { }

    public class SynchronizeEvent : SessionEvent
    {
        public readonly Action Action;
        public SynchronizeEvent(Action action) { Action = action; }
    }

    public class AddedToManagerEvent : SessionEvent { }
    public class PrepareForLoadEvent : SessionEvent { }
    public class ExpiredEvent : SessionEvent { }
    public class UnloadEvent : SessionEvent { }
    public class PersistSessionEvent : SessionEvent { }

    public class AttachEvent : SessionEvent
    {
        public readonly object Service;
        public AttachEvent(object service) { Service = service; }
    }

    public class ManifestEvent : SessionEvent
    {
        public readonly SessionManifest Manifest;
        public ManifestEvent(SessionManifest manifest) { Manifest = manifest; }
    }

    public class PersistErrorEvent : SessionEvent
    {
        public new readonly Exception Error;
        public PersistErrorEvent(Exception error) { Error = error; }
    }
}
