/*
 * Contract for writing a command to an untyped writer object within an execution context.
 */
using QUASADEX;


namespace QUASADEX.Interfaces
{
    public interface ICommandSerializable
    {
        #region Members

        void WriteTo(IExecutionContext ec, object writer);

        #endregion
    }
}
