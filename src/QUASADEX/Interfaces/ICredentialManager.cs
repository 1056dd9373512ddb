/*
 * Handle object that lists password containers, registers credential sources with an optional
 * owner, and searches for passwords.
 */
using System.Collections.Generic;

using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Security.Passwords;
using QUASADEX.Interfaces.Security;

namespace QUASADEX.Interfaces
{
    public interface ICredentialManager : IHandleObject
    {
        #region Members

        IEnumerable<IPasswordContainer> Containers { get; }

        /// <summary>
        /// The owner defaults to null, and the registration result comes back as an untyped object.
        /// </summary>
        object RegisterSource(
            object argument,
            IPrincipalHandle owner = null);

        PasswordSearchResultCollection
        LookupPassword(PasswordSearchArgument argument);

        #endregion
    }

}
