/*
 * Declares creating an IExecutionContext from an operation object, ExecutionOptions and an acting
 * principal handle.
 */
using System;

using Common;
using Security;
using Security.Authentication;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IExecutionContextFactory
    {
        IExecutionContext Create(Object operation, ExecutionOptions options, IPrincipalHandle actor);
    }
}
