/*
 * Defines marker classes for node and master dispositions that carry no data. Code tells them
 * apart only by their runtime type. One branch holds the node states (unavailable, route
 * unavailable, synchronizing, ready, singular), the other the master lists (initial, continued,
 * super). The sealed classes cannot be extended, while NodeUnavailable, InitialMasterList and
 * ContinuedMasterList can.
 */
namespace Cube.Interface.Network
{
    /// <summary>
    /// Describes the disposition of the network node.
    /// </summary>
    public abstract class Disposition
    {
        #region Constructors

        protected Disposition()
        {
        }

        #endregion
    }

    public abstract class NodeDisposition : Disposition
    {
        protected NodeDisposition()
        {
        }
    }

    public class NodeUnavailable : NodeDisposition
    {
        public NodeUnavailable()
        {
        }
    }

    /// <summary>
    /// Because this derives from NodeUnavailable, a type test for NodeUnavailable also matches a
    /// route-unavailable disposition.
    /// </summary>
    public class NodeRouteUnavailable : NodeUnavailable
    {
        public NodeRouteUnavailable()
        {
        }
    }

    public sealed class NodeSynchronizing : NodeDisposition
    {
        public NodeSynchronizing()
        {
        }
    }

    public sealed class NodeReady : NodeDisposition
    {
        public NodeReady()
        {
        }
    }

    public sealed class NodeSingular : NodeDisposition
    {
        public NodeSingular()
        {
        }
    }

    /// <summary>
    /// Describes the disposition of the network node.
    /// </summary>
    public abstract class MasterDisposition : Disposition
    {
        protected MasterDisposition()
        { }
    }

    public class InitialMasterList : MasterDisposition
    {
        public InitialMasterList()
        {
        }
    }

    public class ContinuedMasterList : MasterDisposition
    {
        public ContinuedMasterList()
        {
        }
    }

    public sealed class SuperMasterList : MasterDisposition
    {
        public SuperMasterList()
        {
        }
    }
}
