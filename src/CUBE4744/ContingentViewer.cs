/*
 * Serves monitoring views of one contingent over its client node. Consensus statistics and the
 * node list are each fetched once through lazy tasks and then reused. Statistics are rendered to
 * SVG through a content reader, and the node list is built by merging each node address with any
 * status reported for it. Execute forwards arbitrary operations and supplies the viewer's
 * credential when an operation has no security context. Starting the simulator goes through the
 * queued event handler registered in the constructor, not a direct call.
 */
using Common;
using Common.Stateful;
using BRIVOTEC.Contingent;
using BRIVOTEC.Consensus.Statistics;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Network;
using DRATAVEL.Data;
using CUBE4744.Monitoring.Abstract;
using CUBE4744.Monitoring.Data;
using System;
using System.Collections.Generic;
using System.Data;
using CUBE4744.Monitoring;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Security.Cryptography.X509Certificates;

namespace CUBE4744
{
    public class ContingentViewer : StatefulObject, IContingentViewer
    {
        CUBE4744.Monitoring.ContingentSimulatorWrapper _simulator;

        private Lazy<Task<ConsensusStatisticsDataSet>> _consensusstatistics;

        /// <summary>
        /// Event type that QueueEvent delivers to ProcessSimulatorStart.
        /// </summary>
        class SimulatorStartEvent : WaitableEventTaskBase<int> { }

        class ConsensusStatisticsEvent : WaitableEventTaskBase<Stream> { }

        private Lazy<Task<ContingentNodeCollection>> _contingentnodecollection;

        public X509Certificate2 Credential { get; }

        public IContingentEntry Entry { get; }

        protected Task<ConsensusStatisticsDataSet> ConsensusStatistics => _consensusstatistics.Value;

        MenuBuilder MB { get; }

        NodeStatusCollection Nodes { get; }

        public ContingentViewer(IContingentEntry entry, X509Certificate2 credential)
        {
            Entry = entry;
            Credential = credential;
            Nodes = new NodeStatusCollection(this);
            MB = new MenuBuilder();
            _consensusstatistics = new Lazy<Task<ConsensusStatisticsDataSet>>(ValidateConsensusStatistics);
            _contingentnodecollection = new Lazy<Task<ContingentNodeCollection>>(ValidateContingentNodeCollection);
            //simulator delegator:
            AddHandler<SimulatorStartEvent>(ProcessSimulatorStart);
        }

        /// <summary>
        /// Wraps an already fetched statistics data set and writes it as SVG when Read is called.
        /// </summary>
        class ConsensusFlowerReader : IContentReader
        {
            public string ContentType => "image/svg+xml";

            ConsensusStatisticsDataSet DataSet { get; }

            public ConsensusFlowerReader(ConsensusStatisticsDataSet ds)
            {
                DataSet = ds;
            }

            /// <summary>
            /// The conversion runs synchronously on the calling thread, and an already completed
            /// task is returned.
            /// </summary>
            public Task Read(Stream destination)
            {
                StatisticsConverter.ConvertConsensusStatisticsToFlower(destination, DataSet);
                return Task.FromResult(0);
            }
        }

        protected override bool ShowEvents => true;

        /// <summary>
        /// Sends the "consensus-statistics" control operation. The trace reads the first Summary
        /// row, so the returned data set must have at least one summary row.
        /// </summary>
        async Task<ConsensusStatisticsDataSet> ValidateConsensusStatistics()
        {
            var control = new BRIVOTEC.Consensus.Client.Operations.Abstract.ControlOperation();
            control.Action = "consensus-statistics";
            Trace(true, "M4784-05: waiting for node ...");
            var node = await Entry.GetNode();
            Trace(true, "M4784-05: execute control ...");
            await node.Execute(control);
            ConsensusStatisticsDataSet result = control.ConsensusStatistics;
            Trace(true, "M4784-05: received statistics from "+result.Summary.Rows[0]["NumberOfNodes"]+" node(s).");
            return result;
        }

        private async Task<ContingentNodeCollection> ValidateContingentNodeCollection()
        {
            var clientnode = await Entry.GetNode();
            var result = new ContingentNodeCollection();
            // All nodes are converted concurrently, and WhenAll keeps the results in the order of
            // ContingentNodes.
            var tasks = clientnode.ContingentNodes.Select(ConvertNode);
            result.Nodes = new List<ContingentNodeResult>(await Task.WhenAll(tasks));
            return result;
        }

        public Task<ContingentNodeCollection> GetContingentNodes() => _contingentnodecollection.Value;

        /// <summary>
        /// Only name "consensus-statistics" with format "svg" or ".svg" is accepted; every other
        /// name or format throws NotSupportedException.
        /// </summary>
        public async Task<IContentReader> GetContentReader(string name, string format = null)
        {
            switch (name)
            {
                case "consensus-statistics": switch (format)
                    {
                        case "svg":
                        case ".svg":
                            var ds = await ConsensusStatistics;
                            return new ConsensusFlowerReader(ds);
                        default:
                            throw new NotSupportedException("E4784-04: CUBE contingent viewer content format " + format.Quote() + " was not supported.");
                    }
                default:
                    throw new NotSupportedException("E4783-05: CUBE contingent viewer content element " + name.Quote() + " was not supported.");
            }
        }

        public async Task<BRIVOTEC.Consensus.Client.Operations.Abstract.Operation> Execute(BRIVOTEC.Consensus.Client.Operations.Abstract.Operation op)
        {
            // An existing security context on the operation is kept; the credential is used only
            // to fill a missing one, and only when a credential exists.
            if (Credential != null)
                op.Security = op.Security ?? new ClientSecurityContext(Credential);
            var clientnode = await Entry.GetNode();
            await clientnode.Execute(op);
            return op;
        }

        /// <summary>
        /// Creates the wrapper only once; repeated start events leave the existing one in place.
        /// </summary>
        void ProcessSimulatorStart(SimulatorStartEvent @event)
        {
            if (_simulator == null)
                _simulator = CreateSimulator();
        }

        private async Task<ContingentNodeResult> ConvertNode(NetworkAddress address)
        {
            ContingentNodeResult result = new ContingentNodeResult();
            result.SAddress = address.SAddress;
            // Requires an address string of at least eight characters, because Substring throws
            // otherwise.
            result.SAddress8 = result.SAddress.Substring(0, 8);
            result.NetworkName = address.NetworkName;
            // With no status entry or a null status, the result carries only the address fields
            // and the actions.
            var entry = Nodes.GetEntry(address);
            if (entry != null)
            {
                StatusResponse status = await entry.Status;
                if (status != null)
                {
                    result.UPN = status.UPN;
                    foreach (object item in status.Items)
                    {
                        // Status items are matched by type, and any item of another type is
                        // ignored.
                        switch (item)
                        {
                            case NodeStatus ns:
                                result.NumberOfKeys = ns.NumberOfKeys;
                                result.NumberOfNodes = ns.NumberOfNodes;
                                result.KeyIdentifier = ns.KeyIdentifier;
                                break;
                            case StorageStatus stor:
                                result.StorageKey = stor.StorageKey.ToBase32();
                                break;
                            case SessionStatus sess:
                                result.ActiveQuota = sess.ActiveQuota;
                                result.BSUsed = sess.BSUsed;
                                break;
                        }
                    }
                }
            }
            // Actions are computed from the filled-in result, so they reflect whatever status
            // fields were set above.
            result.Actions = MB.GetActions(result);
            return result;
        }

        public Task StartSimulator() => QueueEvent(new SimulatorStartEvent()).Task;

        CUBE4744.Monitoring.ContingentSimulatorWrapper CreateSimulator()
        {
            return new CUBE4744.Monitoring.ContingentSimulatorWrapper();
        }
    }
}
