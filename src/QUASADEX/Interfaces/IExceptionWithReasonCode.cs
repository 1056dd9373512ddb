/*
 * General exception that also exposes an error reason code.
 */
using QUASADEX.Commands.Errors;
using QUASADEX.Commands;
using QUASADEX.Attributes;

namespace QUASADEX.Interfaces
{
    public interface IExceptionWithReasonCode: IGeneralException
    {
        #region Members

        ErrorReasonCode Code { get; }

        #endregion
    }
}
