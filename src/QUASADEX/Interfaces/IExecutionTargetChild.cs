/*
 * Disposable execution target that has a parent, read through Parent and assigned with SetParent.
 */
using System;
using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    public interface IExecutionTargetChild:IExecutionTarget, IDisposable
    {
        #region Members

        IExecutionTarget Parent { get; }

        void SetParent(IExecutionTarget parent);

        #endregion
    }
}
