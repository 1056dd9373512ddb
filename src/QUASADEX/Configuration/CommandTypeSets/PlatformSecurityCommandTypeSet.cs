/*
 * Lists, as an ITypeSet, the X509 certificate commands, their filter and result types, two
 * certificate source interfaces and the PFX install command. The iterator replays these fourteen
 * types in a fixed order.
 */
using System.Collections.Generic;

using QUASADEX.Commands;
using QUASADEX.Commands.Platform;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Results;
using Common;
using Security;

namespace QUASADEX.Configuration.CommandTypeSets
{
    public class PlatformSecurityCommandTypeSet : ITypeSet {
        public IEnumerable<System.Type> GetTypes() {
            // Interface types are yielded alongside the concrete classes; typeof accepts them as
            // it does any type.
            yield return typeof(IX509CertificateEnumerationSource);
            yield return typeof(ICertificateObjectSource);


            yield return typeof(X509Command);
            yield return typeof(X509AuthorityCreateCommand);
            yield return typeof(X509CertificateInstallCommand);
            yield return typeof(X509CertificateListCommand);
            yield return typeof(X509CertificateOpenCommand);
            yield return typeof(X509CertificatePrintCommand);
            yield return typeof(X509CertificateFilter);
            yield return typeof(X509CertificateExportCommand);
            yield return typeof(X509CertificateCheckCommand);

            yield return typeof(X509CertificateResult);
            yield return typeof(X509CertificateResultCollection);

            // PlatformPfxInstallCommand comes from QUASADEX.Commands.Platform but is yielded here,
            // not in PlatformCommandTypeSet.
            yield return typeof(PlatformPfxInstallCommand);
        }
    }
}
