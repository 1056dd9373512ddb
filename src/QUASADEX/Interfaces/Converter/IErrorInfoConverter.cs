using System;
using System.Collections.Generic;
using QUASADEX.Commands.Errors;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts exceptions to error descriptions that travel as results, and back.
    /// </summary>
    public interface IErrorInfoConverter
    {
        ErrorInfo GetErrorInfo(Exception ex);

        Exception ConvertToException(IEnumerable<ErrorInfo> errors);

        Exception ConvertToException(ErrorInfo e);
    }
}
