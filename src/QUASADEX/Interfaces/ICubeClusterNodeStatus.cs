/*
 * Narrow status view matching the IsMarkProcessing and DebugState members of ICubeClusterNode.
 */
namespace QUASADEX.Interfaces
{
    public interface ICubeClusterNodeStatus
    {
        #region Members

        bool IsMarkProcessing { get; }

        object DebugState { get; }
        #endregion
    }
}
