/*
 * Terminal view of the client stack that exposes separate input, output and error streams.
 */
using System.IO;


namespace QUASADEX.Interfaces

{
    public interface IConsoleTerminalEmulation : IConsoleAdapterStack
    {
        #region Members

        Stream Input { get; }

        Stream Output { get; }

        Stream Error { get; }

        #endregion
    }
}
