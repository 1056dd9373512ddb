using System;
using System.Web;
using Communication.Server.HTTP;

namespace Communication.Interfaces
{
    /// <summary>
    /// Makes the cookie session binder of a request: the arguments are the request's context and
    /// the provider that holds the web session manager.
    /// </summary>
    public class CookieSessionBinderfactory
    {
        public ICookieWebSessionBinder CreateInstance(object[] arguments)
        {
            return new CookieWebSessionBinder((HttpContextBase)arguments[0], (IServiceProvider)arguments[1]);
        }
    }
}
