/*
 * Exposes a trust scope.
 */
using QUASADEX.Trust;

namespace QUASADEX.Interfaces
{
    public interface IEvidenceReferrer
    {
        #region Definitions

        #endregion

        #region Members

        ITrustScope Scope { get; }

        #endregion
    }

}
