
using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Extensions;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Commands.Identity;

namespace QUASADEX.Security.Principals
{
    /// <summary>
    /// 2018.06.02: principal handle at this point handles all trust relationship services,
    /// and provides groundwork for basic principal state management.
    /// </summary>
    public abstract class PrincipalHandle026Services : PrincipalHandle025Domain
    {
        public PrincipalHandle026Services(IExecutionTarget target) : base(target)
        {}

        /// <summary>
        /// W2328-50: Services locator strategy is based on the knowledge of the principal regarding the worldview.
        /// The leap of faith is implemented for unknown trust relationship, so user provided claims are always
        /// allowed to connect services.
        /// </summary>
        /// <param name="service">Specifies the service name and identification.</param>
        /// <param name="protocol">Allows futher specifier to constrain service query (e.g. endpoint).</param>
        public sealed override ServiceLocator GetServiceLocator(ServiceSpecifier service, object protocol)
        {
            ServiceLocator locator = null;

            // Null throws before any trust check, so anonymous callers also get the exception.
            service = service ?? throw new System.ArgumentNullException();

            //PRE:  the worldview has trust relationship with the principal

            if (IsTrustedName == true)
            {
                DomainServiceSpecifier specifier;
                IdentitySelector selector = IdentityConverter.ConvertToSelector(QualifiedName);
                if (selector is HostedIdentitySelector hosted)
                {
                    specifier = new DomainServiceSpecifier();
                    specifier.Specifier = service;
                    // Only a hosted identity carries a domain; every other selector kind yields
                    // null.
                    specifier.Domain = hosted.Domain.Domain;

                    locator = Target.GetDomainService(specifier);
                }
                else
                {
                    Common.Log.Restraint(
                        "R2328-01: principal [" + this + "] service [" + service + "] locator search for [" + selector + "] was not supported, return empty collection.");
                }
            }
            else
            {
                Common.Log.Forward("M2328-51: principal [" + this + "] service [" + service + "] locator was not available for anonymous user.");

                //POST:  cannot resolve the well-known location for anonymous user
            }

            return locator;
        }
    }
}
