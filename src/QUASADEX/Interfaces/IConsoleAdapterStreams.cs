/*
 * Adds raw input and output streams and a Terminate call with an untyped reason to the client
 * stack.
 */
using System.IO;

namespace QUASADEX.Interfaces
{
    public interface IConsoleAdapterStreams : IConsoleAdapterStack
    {
        #region Members

        Stream Input { get; }

        Stream Output { get; }

        void Terminate(object reason);

        #endregion
    }
}
