/*
 * Combines execution context, context operation, variables and IDisposable, adding an Initialize
 * method.
 */
using System;

namespace QUASADEX.Interfaces.Executive
{
    public interface ITopLevelExecutionContext : IExecutionContext, IContextOperation, IDisposable, IExecutionContextVariables
    {
        void Initialize();
    }
}
