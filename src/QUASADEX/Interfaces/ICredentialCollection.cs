/*
 * Stores credentials by location string, looks one up by location, and invalidates a credential
 * object.
 */
using QUASADEX.Interfaces;
using QUASADEX.Commands.Security.Passwords;
using Common;

namespace QUASADEX.Interfaces
{
    [ObjectFactory]
    public interface ICredentialCollection
    {
        #region Definitions
        #endregion

        #region Started

        void RegisterCredential(
            string location,
            object credential);

        /// <summary>
        /// Returns an int count rather than a flag.
        /// </summary>
        int InvalidateCredential(
            object credential);

        /// <summary>
        /// The result is untyped, so callers cast it to the credential kind they registered.
        /// </summary>
        object QueryCredential(
            string location);

        #endregion

    }
}
