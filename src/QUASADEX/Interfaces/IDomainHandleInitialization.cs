/*
 * Extends a domain handle with an Initialize step and a SetManifest overload that records the
 * information source instead of a manifest kind.
 */
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Sources;
using QUASADEX.Commands.Identifiers;

using QUASADEX.Trust;

using QUASADEX.Interfaces;

using Common;


namespace QUASADEX.Interfaces
{
    public interface IDomainHandleInitialization : IDomainHandle
    {
        #region Definitions


        #endregion

        #region Members

        void Initialize();

        /// <summary>
        /// Overloads the inherited SetManifest, which takes a ManifestKind instead of a source
        /// specifier.
        /// </summary>
        void SetManifest(IReadOnlyPublicationRecord manifest, InformationSourceSpecifier source);

        #endregion
    }
}
