/*
 * Lists six types from the interfaces, server and exceptions namespaces in a private static array,
 * built once when the class is first initialized.
 */
using System;

namespace Communication
{
    internal class HttpCommunicationTypeSet
    {
        private static readonly Type[] _types = new[]
        {
            typeof(Communication.Interfaces.IWebHandlerProcessSession),
            typeof(Communication.Interfaces.IHttpHandler),
            typeof(Communication.Interfaces.IWebHandlerWithSessionSupport),
            typeof(Communication.Interfaces.HttpVirtualPath),
            typeof(Communication.Server.HTTP.SessionDataSerializer),
            typeof(Communication.Exceptions.WebSessionAuthenticationException),
        };
    }
}
