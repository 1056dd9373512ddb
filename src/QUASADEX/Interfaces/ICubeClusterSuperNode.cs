/*
 * Cluster node that adds a second, external network adapter alongside the Adapter inherited from
 * ICubeClusterNode. The IHandle base listed here is already inherited through ICubeClusterNode.
 */
using Common;
using Common.Xml;

using QUASADEX.Commands;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Cube.Results;
using QUASADEX.Commands.Cube.Specifiers;
using QUASADEX.Commands.Identifiers;
using Cube.Interface;
using Cube.Interface.Certificates;

using Cube.Interface.Consensus;
using Cube.Interface.Mark;
using QUASADEX.Interfaces;


using Cube.Diagnostics;


namespace QUASADEX.Interfaces
{
    public interface ICubeClusterSuperNode
        : ICubeClusterNode
        , IHandle
    {
        #region Members

        ICubeNetworkAdapter ExternalAdapter { get; }

        #endregion
    }
}
