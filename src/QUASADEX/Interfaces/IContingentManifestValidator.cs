/*
 * Holds a contingent name, its read-only publication manifest, settings and a SUR service URL, and
 * validates a supplied manifest record.
 */
using Common;

using Cube.Interface;


namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IContingentManifestValidator
    {
        #region Members

        string Contingent { get; }

        IReadOnlyPublicationRecord Manifest { get; }

        IContingentSettings Settings { get; }

        string SurServiceURL { get; }

        /// <summary>
        /// Returns nothing, so no outcome comes back through the return value.
        /// </summary>
        void
        ValidateManifest(IReadOnlyPublicationRecord cm);

        #endregion
    }
}
