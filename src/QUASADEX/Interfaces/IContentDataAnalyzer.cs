/*
 * Accumulates content either as whole objects or as byte ranges, then yields content data
 * statistics from GetResult.
 */
using QUASADEX.Commands.Content.Results;
using QUASADEX.Interfaces;

using Common;

namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface IContentDataAnalyzer
    {
        #region Members

        void
        Add(object argument);

        /// <summary>
        /// The buffer is given with an offset and a byte count rather than as a whole array.
        /// </summary>
        void
        Add(byte[] buffer, int offset, int bytes);

        ContentDataStatistics
        GetResult();

        #endregion
    }
}
