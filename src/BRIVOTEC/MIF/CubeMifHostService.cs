using BRIVOTEC.MIF.Abstract;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using CommonMessages = BRIVOTEC.Network.Logical.Messages;

namespace BRIVOTEC.MIF
{
    /// <summary>
    /// MIF host service.  This service serves MI queries from the sources
    /// enumerated over named pipes on the local host.
    /// </summary>
    public class CubeMifHostService : MIFNetworkServiceBase
    {
        public override BindScope Scope => BindScope.Public;

        public CubeMifHostService(INetworkAdapter adapter)
            : base(adapter)
        {
        }

        /// <summary>
        /// See base class documentation.
        /// </summary>
        protected override global::MIF.IMISource AcquireSource()
        {
            // Each acquisition builds a new enumerator and populates it before returning, so the
            // first query already sees the sources present at that moment.
            var source = new global::MIF.Monitor.MINamedPipeEnumerator();
            source.Populate();
            return source;
        }
    }

    /// <summary>
    /// MIF Service.  This service exposes the MIManager for the MI events
    /// stored in the local host.
    /// </summary>
    public class MIFNetworkService : MIFNetworkServiceBase
    {
        /// <summary>
        /// Unlike the host service, this keeps the default local bind scope and serves the shared
        /// MIManager instance rather than building a source.
        /// </summary>
        public MIFNetworkService(INetworkAdapter adapter)
            : base (adapter)
        {
        }

        /// <summary>
        /// See base class documentation.
        /// </summary>
        protected override global::MIF.IMISource AcquireSource() => global::MIF.MIManager.Instance;
    }
}
