/*
 * Declares evaluating in an IExecutionContext, yielding an IManifestHandler.
 */
using QUASADEX.Commands;
using QUASADEX.Commands.Deployment;


namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IManifestHandler
    {
        IManifestHandler Evaluate(IExecutionContext ec);
    }
}
