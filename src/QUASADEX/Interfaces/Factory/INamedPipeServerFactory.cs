/*
 * Declares creating a named pipe server for a pipe name, from either one execution target or a
 * target factory.
 */
using System;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface INamedPipeServerFactory
    {
        INamedPipeServer CreateServer(IExecutionTarget target, String pipename);

        INamedPipeServer CreateServer(IExecutionTargetFactory targetfactory, String pipename);
    }
}
