/*
 * Builds the authentication service driver for a method specifier. The caller sets the method with
 * WithMethod and then calls Create, which maps the specifier's runtime type to a driver interface
 * type and asks ObjectFactory for an instance of it. Open identity methods resolve an interface
 * name by convention and fall back to a generic one, the hosting method maps to a fixed interface,
 * and any other method is refused.
 */
using System;
using Common;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;

namespace QUASADEX.Security
{
    internal class AuthenticationDriverFactory
    {
        private readonly IExecutionTarget _target;

        AuthenticationMethodSpecifier _method;

        protected bool Verbose = false;

        public AuthenticationDriverFactory(IExecutionTarget etparent)
        {
            _target = etparent;
        }

        public AuthenticationDriverFactory WithMethod(AuthenticationMethodSpecifier method)
        {
            _method = method;

            return this;
        }

        public IAuthenticationServiceDriver Create()
        {
            IAuthenticationServiceDriver service;

            var method = ValidateMethod();

            Type handler = null;

            if (method is QUASADEX.Commands.Security.OpenIdentity.OpenAuthenticationMethodSpecifier)
            {
                var csn = method.GetType().Name;

                csn = csn.TrimSuffix("AuthenticationMethodSpecifier");

                // There are at most two attempts: first the method-specific interface, then the
                // generic OpenID one. For a specifier class named XAuthenticationMethodSpecifier,
                // the first name tried is IXAuthenticationServiceDriver. The warning is logged
                // only after the specific lookup fails, and the loop stops at the first successful
                // resolve.
                for (var i = 0; i < 2; i++)
                {
                    string typename;

                    if (i == 0)
                    {
                        typename = "I" + csn + "AuthenticationServiceDriver";
                    }
                    else
                    {
                        typename = "IGenericOpenIDAuthenticationServiceDriver";
                    }

                    if (PartialTypeResolver.TryResolve(typename, null, out handler))
                    {
                        break;
                    }

                    if (i == 0)
                    {
                        Log.Warning("W2179-10: OPENID no specific driver [{0}] found.", typename);
                    }
                }
            }
            else if (method is Hosting2109AuthenticationMethodSpecifier)
            {
                handler = typeof(IHosting2109AuthenticationDriver);
            }
            else
            {
                throw new NotSupportedException(@"E2109-11: authentication method [" + method + @"] is not supported.");
            }

            // The handler is null here only when both open identity lookups failed.
            if (null == handler)
            {
                throw new ArgumentException("E2109-13: failed to resolve handler type for method [" + method + "].");
            }

            // A null instance from the factory is turned into an exception, so Create never
            // returns null.
            service = (IAuthenticationServiceDriver)ObjectFactory.GetService(handler) ?? throw new ArgumentException(@"E2109-10: failed to create driver [" + handler.FullName + "].");

            if (Verbose)
            {
                Log.Debug("M2161-41: authentication driver [" + service + "] created.");
            }

            return service;
        }

        /// <summary>
        /// Create cannot proceed unless WithMethod was called with a non-null specifier.
        /// </summary>
        private AuthenticationMethodSpecifier ValidateMethod()
        {
            return _method ?? throw new Exception("E2109-12: method specifier required.");
        }
    }
}
