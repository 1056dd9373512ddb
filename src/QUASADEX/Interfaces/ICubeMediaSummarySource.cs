/*
 * Produces a collection that summarises cube media, on request.
 */
using QUASADEX.Commands.Cube.Results;
using Cube.Interface;


namespace QUASADEX.Interfaces
{
    public interface ICubeMediaSummarySource
    {
        #region Members

        CubeMediaSummaryCollection GetSummary();

        #endregion
    }
}
