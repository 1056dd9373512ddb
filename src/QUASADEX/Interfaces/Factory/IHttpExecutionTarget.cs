using System;

namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// The IHttpExecutionTarget interface encapsulates a target that uses HTTP as the communication protocol. It
    /// assumes that tunnel management is being take care of by the underlying layers.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IHttpExecutionTarget : IExecutionTarget, IDisposable, IRemoteExecutionTarget
    {
        String Location { get; }
    }
}
