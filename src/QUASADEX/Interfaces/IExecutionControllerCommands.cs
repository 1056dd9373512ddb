/*
 * Lists the command types that a controller supplies.
 */
using System;
using System.Collections.Generic;

namespace QUASADEX.Interfaces
{
    public interface IExecutionControllerCommands
    {
        #region Members

        IEnumerable<Type> GetCommands();

        #endregion

    }
}
