/*
 * Records a result for each asset identifier and retrieves whatever was recorded for an
 * identifier.
 */
using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    public interface IExecutionContextAssetUseTracker
    {
        #region Methods
        void ReportAssetUsed(IAssetIdentifier id, object result);

        object GetAssetUsed(IAssetIdentifier id);

        #endregion
    }

}
