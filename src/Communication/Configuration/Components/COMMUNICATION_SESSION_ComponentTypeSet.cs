/*
 * Holds a fixed list of nineteen types from the session interfaces and diagnostics namespaces. The
 * list mixes interfaces, classes, trace flags, one enum and one static class. The class has no
 * other members, and the array is private, so nothing outside the class can read it directly.
 */
namespace Communication.Configuration.Components
{
    using System;

    internal class COMMUNICATION_SESSION_ComponentTypeSet
    {
        /// <summary>
        /// Built once when the class is first initialized. The array is readonly, but its entries
        /// can still be replaced from inside the class. Because typeof needs no instance, static
        /// types such as WebSessionSettings and enums such as SessionType can sit next to
        /// interfaces.
        /// </summary>
        static readonly Type[] _types = new Type[]
        {
            typeof (Communication.Interfaces.IWebBrowserSession),
            typeof (Communication.Interfaces.IServerServiceControl),
            typeof (Communication.Interfaces.INetworkServer),
            typeof (Communication.Interfaces.HttpVirtualPath),
            typeof (Communication.Interfaces.IUserAgentQualifier),
            typeof (Communication.Interfaces.ISessionDataSerializer),
            typeof (Communication.Interfaces.IServerSessionControl),
            typeof (Communication.Interfaces.IHttpResponseFormatter),
            typeof (Communication.Interfaces.IServerSessionObject),
            typeof (Communication.Interfaces.ServerManifest),
            typeof (Communication.Interfaces.SessionAuthenticationData),
            typeof (Communication.Interfaces.IWebServerManager),
            typeof (Communication.Interfaces.ICookieWebSessionBinder),
            typeof (Communication.Interfaces.ICORSWebHandlerSupport),
            typeof (Communication.Diagnostics.WebSessionTraceFlag),
            typeof (Communication.Diagnostics.WebSessionAuthenticationTraceFlag),
            typeof (Communication.Interfaces.WebSessionSettings),
            typeof (Communication.Interfaces.IAuthenticationPrincipalSession),
            typeof (Communication.Interfaces.SessionType),
        };
    }
}
