/*
 * Declares building session results. It produces a handle result collection from long-keyed pairs
 * and a filter argument, and a status result for an execution target in an int-selected format. It
 * also reports the executable version string.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands.Session;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface ISessionStatusConverter
    {
        String GetExecutableVersion();      

        SessionHandleResultCollection ConvertToSessionHandleResult(IExecutionContext ec, IEnumerable<KeyValuePair<long, object>> pairs, object filterargument);

        SessionStatusResult ConvertToSessionStatusResult(IExecutionContext ec, IExecutionTarget et, int format);
    }
}
