/*
 * Defines the per-node view that IContingentMonitor hands out through GetNodeGuard, Nodes and
 * Members: read-only flags about a peer's certificate, connectivity, membership and
 * synchronization, plus commands and receive callbacks that move it along. Being an interface, it
 * holds no state of its own, so every flag and transition lives in the implementing class, which
 * alone decides the order in which these calls are valid.
 */
using System;
using System.Collections.Generic;

using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Data.Persistent;
using BRIVOTEC.Contingent;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Messages;
using BRIVOTEC.Network.Physical.Elements;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Consensus.Abstract
{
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
        DateTime LastModified { get; }
        string NetworkName { get; }
        string DebugState { get; }
        ContingentNodeState NodeState { get; }
        /// <summary>
        /// Typed apart from NodeState: NodeState is a ContingentNodeState, the same type that
        /// ReceiveNodeState accepts, while this one is a ContingentGuardState.
        /// </summary>
        ContingentGuardState SSV { get; }
        bool IsCertificateOutstanding { get; }
        bool IsConnected { get; }
        bool IsInjectionReady { get; }
        bool IsMeshed { get; }
        bool IsOperational { get; }
        bool IsTimedOut { get; }
        bool IsUnreachable { get; }
        bool WasCertIssued { get; }
        bool WasCertReceived { get; }
        void LoadMember(ContingentMemberSetupData data);
        void ConnectStart();
        void ConnectConclude();
        bool InjectionRequest();
        void StartMeshing();
        void StartRecovery();
        void StartJoin();
        void SetOperational();
        void EndRecovery();
        void ReportFailed(Exception error);
        /// <summary>
        /// Request and response share the ServiceStatusMessage type, so which of the two a message
        /// is comes only from which of these methods is called.
        /// </summary>
        void ReceiveServiceStatusRequest(ServiceStatusMessage ssq);
        void ReceiveServiceStatusResponse(ServiceStatusMessage ssr);
        void ReceiveNodeState(ContingentNodeState rs);
        void ReceiveInject();
        void ReceiveCertificate();
        void ReceiveMeshing(StatusMessage status);
        void ReceiveJoinResponse();
        bool RegisterEndpoint(ServiceEndpointDescriptor sep);
        void RegisterService(string servicename);
        DateTime StartSynchronization(DateTime lastrts);
        void SynchronizationReceived(SynchronizationData sdata);
        void SetStatusPending(StatusMessage message);
        bool ClearPending_STATUS(BRIVOTEC.Network.Message message);
    }
}
