using System;
using System.Collections.Generic;

using QUASADEX.Interfaces;

using QUASADEX.Commands;
using QUASADEX.Commands.Identifiers;
using QUASADEX.Commands.Identity;

using QUASADEX.Trust;

using QUASADEX.Interfaces.Identity;

using Common;



namespace QUASADEX.Interfaces
{

    /// <summary>
    /// Represents a domain whose manifest has been located
    ///  this can either be refreshed from a namespace or
    /// nested underneth a domain management object that is
    /// focused on a restricted specifier list
    /// </summary>
    public interface IDomainHandle
        : IHandle
        , IObjectWithExecutionTarget
        , IObjectWithState
        , IObjectWithTrustCollection
        , IObjectWithStorageBinding
        , IServiceProvider
    {
        #region Members

        /// <summary>
        /// All errors seen; Reason holds the one behind failure.
        /// </summary>
        IEnumerable<Exception> Errors { get; }

        /// <summary>
        /// Becomes true when ALL resources are availabvle
        /// </summary>
        bool IsReady { get; }

        bool IsFailed { get; }

        string Name { get; }

        Exception Reason { get; }

        DomainSpecifier Specifier { get; }

        IReadOnlyPublicationRecord TrustList { get; }

        IReadOnlyPublicationRecord Manifest
        { get; }

        string DebugState { get; }

        event EventHandler StateChanged;

        /// <summary>
        /// With canwait false the lookup is not meant to wait for the domain to be ready.
        /// </summary>
        ServiceLocator
        GetServiceLocator(ServiceSpecifier service, object protocol = null, bool canwait = true);

        /// <summary>
        /// The storage or an error arrives through the completion callback.
        /// </summary>
        void GetStorage(Action<ICubeStorage, Exception> completion);

        void SetManifest(ManifestKind kind, IReadOnlyPublicationRecord pr);

        /// <summary>
        /// Timeout defaults to 0 and completion to null.
        /// </summary>
        void WaitReady(double timeout = 0, Action completion = null);

        void Invalidate();

        /// <summary>
        /// The completion gets null on success or the Exception on failure.
        /// </summary>
        void WaitCondition(object condition, Action<Exception> completion);

        #endregion
    }
}
