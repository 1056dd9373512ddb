/*
 * Lets an exception expose an error reason object.
 */
using QUASADEX.Commands;

namespace QUASADEX.Interfaces
{
    public interface IExceptionWithReason
    {
        #region Members

        ErrorReason Reason { get; }

        #endregion
    }
}
