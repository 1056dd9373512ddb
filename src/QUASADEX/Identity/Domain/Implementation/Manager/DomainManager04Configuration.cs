/*
 * Decides whether a domain specifier names the superior domain. It runs a platform domain-get
 * command for the superior storage locator and compares the returned domain name with the
 * specifier's name.
 */
#define  CONTRACTS
using System;

using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Internal;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Platform;
using System.Diagnostics.Contracts;
using QUASADEX.Commands.Catalog;
using QUASADEX.Extensions;

namespace QUASADEX.Identity.Domain.Implementation.Manager
{
    internal abstract class DomainManager04Configuration : DomainManager03Entries
    {
        protected DomainManager04Configuration(IExecutionTarget et) : base(et)
        {
        }

        public override bool IsSuperior(QUASADEX.Commands.Identity.DomainSpecifier domspec)
        {
            CatalogDomainInfo info;

            Target.ExecuteExtract(
                out info, 
                new PlatformDomainGetCommand() { Purpose = new SuperiorStorageLocator() });

            // The comparison ignores case under the invariant culture, so Alpha.Test matches
            // alpha.test.
            return info.Domain.Equals(domspec.Name, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
