/*
 * Picks an available storage binding, given the bindings that already exist.
 */
using System.Collections.Generic;

using Cube.Interface.Consensus;


namespace QUASADEX.Interfaces
{
    public interface ICubeClusterNodeQuota
    {
        #region

        IDataStorageBinding GetAvailableStorage(IEnumerable<IDataStorageBinding> existingbindings);

        #endregion
    }
}
