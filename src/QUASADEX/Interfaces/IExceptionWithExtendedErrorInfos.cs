/*
 * Lets an exception carry an array of detailed error infos.
 */
using QUASADEX.Commands.Errors;

namespace QUASADEX.Interfaces
{
    public interface IExceptionWithExtendedErrorInfos

    {
        #region Members
        ErrorInfo[] Errors { get; }

        #endregion

    }
}
