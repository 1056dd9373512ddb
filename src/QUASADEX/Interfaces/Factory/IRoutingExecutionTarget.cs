using System;

using QUASADEX.Commands.Network;

namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Target that routes to an endpoint and connects lazily.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IRoutingExecutionTarget : IExecutionTarget, IDisposable
    {
        /// <summary>
        /// Tries to create a real IExecutionTarget to the target endpoint.
        /// </summary>
        /// <returns>Valid execution target.</returns>
        IExecutionTarget Connect();
    }
}
