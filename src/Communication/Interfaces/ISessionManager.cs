/*
 * Finds sessions by string id, creates anonymous ones, and accepts added sessions and services.
 */
namespace Communication.Interfaces
{
    using System;

    public interface ISessionManager : IServiceProvider
    {
        IWebBrowserSession Lookup(string id);

        IWebBrowserSession CreateAnonymous (Object context);

        void AddSession (Object session);

        void AddService(IServiceProvider service);
    }
}
