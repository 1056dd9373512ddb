/*
 * Declares configuring from ShellHttpHandlerParameters and exposing a default user interface
 * object.
 */
using QUASADEX.Commands;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface IShellHttpHandler
    {
        object DefaultUserInterface { get; }

        void Configure(IExecutionContext ec, ShellHttpHandlerParameters p);
    }
}
