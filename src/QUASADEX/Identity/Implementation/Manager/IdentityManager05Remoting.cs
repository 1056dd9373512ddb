/*
 * Lets the manager act as its own factory for remote principals. AcquireIdentity accepts only
 * session authentication data as the caller and builds a hosted-identity locator from it. The
 * locator gets the requested name and the authenticated UPN. Its identity service comes either
 * from the session's host URI or from the domain of the requested name, resolved through the
 * target. The host principal, or the default principal when none is given, authenticates the
 * locator. A hosted principal client is then built with the caller's execution context.
 */
using System;
using Communication.Interfaces;
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Commands.Network;
using QUASADEX.Commands.Security;
using QUASADEX.Converter;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Security;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Notifications;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Common.Logging;
using Security;

namespace QUASADEX.Identity.Implementation.Manager
{
    abstract class IdentityManager05Remoting : IdentityManager04Trust, ICollectionPrincipalFactory
    {
        public IdentityManager05Remoting(IExecutionTarget et) : base(et)
        {
        }

        /// <summary>
        /// The manager itself implements ICollectionPrincipalFactory, so this always returns the
        /// same object.
        /// </summary>
        public sealed override ICollectionPrincipalFactory GetRemotePrincipalFactory() { return this; }

        public ISecurityPrincipal AcquireIdentity(IExecutionContext ecaller,String namerequested,ISecurityPrincipal host,Object caller)
        {
            var      remote = (ISecurityPrincipal)null;

            var     locator = new HostedIdentityLocator();
            
            // A null host falls back to the current default principal, which is itself null until
            // a default identity is set.
            host = host??DefaultPrincipal;

            if(caller is Communication.Interfaces.SessionAuthenticationData auth)
            {
                // Replaces the locator created above with a fresh one.
                locator = new HostedIdentityLocator();
                locator.NameRequested = namerequested;
                locator.Name = auth.UPN;

                var url = auth.HostURI;
                // An explicit host URI takes precedence; the domain lookup runs only when the
                // session gives no URI.
                if(url!=null)
                {
                    locator.Services = new ServiceLocator[]
                    {
                        new ServiceLocator().WithSpecifier(new IdentityServiceSpecifier()).WithEndPoints(new UrlEndPointDescriptor[]{ new UrlEndPointDescriptor(){URL = url} })
                    };
                }
                else if(CommonConverters.DomainConverter.TryGetDomainName(locator.NameRequested,out String domain))
                {
                    var idsp = Target.ResolveDomain(domain);

				    locator.Services = new ServiceLocator[]{ idsp.GetServiceLocator(new IdentityServiceSpecifier()) };	
                }
                locator.Authentication = host;
                
                // A setup context is created and disposed around the call; the client itself is
                // built from ecaller.
                using(var ec = Target.CreateContext(ExecutionOptions.Setup))
                {
                    remote = new IdentityFactory(ecaller,null).CreateHostedPrincipalClient(locator);
                }
            }
            else
            {
                // Any caller object other than session authentication data is rejected with
                // NotImplementedException.
                throw new NotImplementedException("E2626-35: identity manager argument ["+caller+"] was not accepted.");
            }
            return remote;
        }
    }
}
