/*
 * Represents one node of a cube cluster, combining the handle, execution target, service provider,
 * labelled handle, parameters, report source, state and URI contracts. It exposes its network
 * adapter, storage, owner, contingent and logical address, readiness and SUR flags, and runtime
 * switches such as Disabled, Muted and IsProposing. Lifecycle calls are Start, Connect and Rejoin.
 * EatMarkResult and Control hand results back through completion callbacks rather than return
 * values.
 */
using System;

using Common;
using Common.Xml;
using QUASADEX.Commands;
using QUASADEX.Commands.Cube;
using QUASADEX.Commands.Cube.Results;
using QUASADEX.Commands.Cube.Specifiers;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Security;
using Cube.Interface;
using Cube.Interface.Certificates;

using Cube.Interface.Consensus;
using Cube.Interface.Mark;

using QUASADEX.Interfaces;


using Cube.Diagnostics;


namespace QUASADEX.Interfaces
{
    public interface ICubeClusterNode
        : IHandle
        , IObjectWithExecutionTarget
        , IServiceProvider
        , IHandleObjectWithLabel
        , IObjectWithParameters
        , ICubeReportSource
        , IObjectWithState
        , IObjectWithURI
    {
        #region Members

        AccessControlSpecifier AccessControl { get; set; }

        ICubeNetworkAdapter Adapter { get; }

        string Contingent { get; }

        object DebugState { get; }

        bool Disabled { get; set; }

        string DisplayName { get; }

        int DispositionCurrent { get; }

        bool IsAvailableSUR { get; }

        bool IsConnectedSUR { get; }

        bool IsMarkProcessing { get; }

        bool IsReady { get; }

        byte[] LogicalAddress { get; }

        bool Muted { get; set; }

        bool IsProposing { get; set; }

        IPrincipalHandle Owner { get; }

        object ReportingStatus { get; }

        int RouteCount { get; }

        NodeServiceLevel ServiceLevel { get; }

        ICubeStorage Storage { get; }

        void Connect(object argument);

        /// <summary>
        /// Takes a long, so byte counts beyond the int range fit.
        /// </summary>
        void CommitBytes(long bytes);

        void Start();

        /// <summary>
        /// The completion receives a MarkStatus, and the method itself returns nothing.
        /// </summary>
        void EatMarkResult(byte[] key, MarkResult result, Action<MarkStatus> completion);

        /// <summary>
        /// The filter defaults to null, so callers may omit it, and the result is an array of
        /// bindings for the key.
        /// </summary>
        IDataStorageBinding[] GetStorageBindings(byte[] key, StorageBindingFilter filter = null);

        void SetNodeCertificate(object argument);

        void Rejoin();

        /// <summary>
        /// The callback signature carries both a result object and an Exception, since the method
        /// itself returns nothing.
        /// </summary>
        void
        Control(
            object controlcode,
            object parameter,
            Action<object, Exception> completion);

        void ReportIncident(IncidentReport report);

        #endregion
    }
}
