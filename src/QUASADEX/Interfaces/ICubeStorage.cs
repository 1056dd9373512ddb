using System;

using Common;

using Security;

using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Commands.Content;

using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Cube;
using Cube.Interface;


using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// This provides upstream access to an underlying cube discovery service.
    /// The intended user space is according to the author, is replicated by a party
    /// index in the number of the contingents or superior/subordinate switches
    /// that manage discovery of resources in the network.
    /// </summary>
    /// <remarks>
    /// Originally design intended as a surrogate, application level files
    /// is not pursued in this iteration of the concept as desirable for reason
    /// that a surrogate file is a headache in its own right, mainly becauase
    /// its unclear whether storage for the contingent is of any interest
    /// in the platform once Cube is adopted.
    ///
    /// The reasoning is that the algorithm now establishes that it is able
    /// to locate the provider that can supply content meeting the user's
    /// specifications of which the most important ones include content fidelity,
    /// security posture, and costs.
    ///
    /// Therefore there is a possibility that the Storage object will be a placeholder
    /// only without much essential meaning
    /// </remarks>
    public interface ICubeStorage
        : IStorageHandle
        , IHandleObject
        , IObjectWithExecutionTarget
        , IObjectWithState
        , IServiceProvider
        , IObjectWithParameters
        , IObjectWithURI
    {
        #region Members
        /// <summary>
        /// Security principal hosting the storage.
        /// </summary>
        ISecurityPrincipal Host { get; }

        /// <summary>
        /// Can be called whenever the storage provider is available
        /// </summary>
        /// <returns></returns>
        UnboundStorageLocator
        GetUnboundLocator();

        /// <summary>
        /// Layers
        /// </summary>
        /// <returns></returns>
        ICubeStorage
        GetAuthenticationLayer();

        /// <summary>
        /// Returns the adapter layer of this storage.
        /// </summary>
        ICubeStorage
        GetAdapterLayer();

        /// <summary>
        /// Returns a view of the storage authenticated as the actor.
        /// </summary>
        ICubeStorage
        GetAuthenticated(object actor);
        #endregion
    }
}
