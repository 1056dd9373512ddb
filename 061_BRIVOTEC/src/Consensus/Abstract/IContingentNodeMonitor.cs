using System;
using System.Collections.Generic;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Abstract
{
    /// <summary>
    /// Per-node view combining address, certificate, service registration, pending status and
    /// synchronization progress.
    /// </summary>
    public interface IContingentNodeMonitor
    {
        NetworkAddress Address { get; }
        IEnumerable<AdapterData> Bindings { get; }
        CertificateSubjectStatus CertificateStatus { get; }
        Subject Subject { get; }
        bool IsActive { get; }
        bool IsLocal { get; }
        bool IsStatusPending { get; }
        bool IsServiceAssigned { get; }
        bool IsSynchronized { get; }
        bool IsMember { get; }
        SynchronizationState Synchronization { get; }
        DateTime LastRTS { get; }
        bool RegisterEndpoint(ServiceEndpointDescriptor sep);
        void RegisterService(string servicename);
        /// <summary>
        /// Takes the last ready-to-sync time and returns a time for this synchronization run.
        /// </summary>
        DateTime StartSynchronization(DateTime lastrts);
        void SynchronizationReceived(SynchronizationData sdata);
        /// <summary>
        /// Marks a status exchange as outstanding for this node.
        /// </summary>
        void SetStatusPending(StatusMessage message);
        /// <summary>
        /// Clears the pending status for the given message; the result reports whether it was
        /// cleared.
        /// </summary>
        bool ClearPending_STATUS(BRIVOTEC.Network.Message message);
    }
}
