/*
 * Returns report data selected by an untyped specifier; ICubeClusterNode inherits this contract.
 */
using QUASADEX.Commands;

using QUASADEX.Interfaces;


namespace QUASADEX.Interfaces
{
    public interface ICubeReportSource
    {
        #region Members

        object GetReportData(object specifier);

        #endregion
    }
}
