/*
 * Pairs a contingent name with its read-only manifest, which is set through SetManifest from an
 * untyped argument.
 */
using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    public interface ICubeStorageContingent  
    {
        #region Members

        string Contingent { get; }

        IReadOnlyPublicationRecord Manifest { get; }

        void SetManifest(object argument);

        #endregion
    }
}
