using QUASADEX;
using QUASADEX.Commands.Cube;
using QUASADEX.Interfaces;
using Common;


namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Additionally implementable control contract for a <see cref="ICubeStorage"/>
    /// </summary>
    public interface ICubeStorageReporting
    {
        #region Members

        /// <summary>
        /// Settable switch that turns reporting on or off.
        /// </summary>
        bool ReportingDisabled { get; set; }
        #endregion
    }

}
