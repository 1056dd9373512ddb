/*
 * Queries the acquisition status of a domain specifier and records a domain's manifest from its
 * handle.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Infrastructure;

using Common;


namespace QUASADEX.Interfaces
{
    public interface IDomainAcquisitionCatalog
    {
        #region Members

        /// <summary>
        /// Uses the fully qualified DomainSpecifier name from the Identity commands namespace.
        /// </summary>
        DomainAcquisitionStatus
        QueryDomainStatus(QUASADEX.Commands.Identity.DomainSpecifier domspec);

        void ReportDomainManifest(IDomainHandle argument);

        #endregion
    }
}
