/*
 * Connects the file adapter on behalf of a given principal handle.
 */
using Common;

using QUASADEX.Interfaces;
using QUASADEX.Commands;


namespace QUASADEX.Interfaces
{
    public interface ICubeNamespaceFileAdapter
    {
        #region Members

        void Connect(IPrincipalHandle actor);

        #endregion
    }
}
