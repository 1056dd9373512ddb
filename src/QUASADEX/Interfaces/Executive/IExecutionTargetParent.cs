/*
 * Declares a disposable IExecutionTarget that exposes ChildSessions along with RegisterChild and
 * UnRegisterChild, each taking an IExecutionTarget.
 */
using System;
using System.Collections.Generic;

using Security;
using QUASADEX.Trust;

namespace QUASADEX.Interfaces.Executive
{
    public interface IExecutionTargetParent : IExecutionTarget, IDisposable
    {
        IEnumerable<IExecutionTarget> ChildSessions { get; }

        void RegisterChild(IExecutionTarget target);
        void UnRegisterChild(IExecutionTarget target);
    }
}
