/*
 * Adapts an asynchronous delegate to IAccessTokenFactory; each GetToken call invokes the delegate
 * again, with no caching.
 */
using System;
using System.Threading.Tasks;

namespace DRATAVEL.Security
{
    public class AccessTokenSource : IAccessTokenFactory
    {
        Func<Task<string>> Factory { get; }

        public AccessTokenSource( Func<Task<string>> factory )
        {
            Factory = factory;
        }


        public Task<string> GetToken() => Factory.Invoke();
    }
}
