/*
 * Reports console status with a report code and optional parameters, and reads a sequence of
 * objects chosen by a specifier.
 */
using System.Collections.Generic;



namespace QUASADEX.Interfaces
{
    public interface IConsoleManager
    {
        #region Members

        /// <summary>
        /// The parameters argument defaults to null.
        /// </summary>
        void ReportConsole(object argument, ConsoleReportCode status, object parameters = null);

        IEnumerable<object> Read(object specifier);

        #endregion
    }
}
