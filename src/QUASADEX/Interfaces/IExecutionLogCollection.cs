/*
 * Reports whether log messages exist and reads them as a sequence.
 */
using System.Collections.Generic;

using Common;

namespace QUASADEX.Interfaces
{
    public interface IExecutionLogCollection
    {
        #region Members

        bool HasLog { get; }

        IEnumerable<ILogMessage> ReadLog();

        #endregion
    }
}
