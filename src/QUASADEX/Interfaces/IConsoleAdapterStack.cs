/*
 * Stack of console adapter clients: Push and Pop each take a client, and ActiveClient exposes the
 * current one.
 */
namespace QUASADEX.Interfaces
{
    public interface IConsoleAdapterStack
    {
        #region Members

        IConsoleAdapterClient ActiveClient { get; }

        void Push(IConsoleAdapterClient client);

        /// <summary>
        /// Pop names the client it removes instead of popping blindly.
        /// </summary>
        void Pop(IConsoleAdapterClient client);


        #endregion
    }
}
