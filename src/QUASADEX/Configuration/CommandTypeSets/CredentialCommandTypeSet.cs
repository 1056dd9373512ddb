/*
 * Gives, through ITypeSet, the six credential types: four protection stereotypes plus the
 * credential and password lookup commands.
 */
using System;
using System.Collections.Generic;

using QUASADEX.StereoTypes.Credentials;
using QUASADEX.Commands.Security;
using QUASADEX.Commands.Security.Abstract;
using QUASADEX.Commands.Security.Passwords;
using Common;

namespace QUASADEX.Configuration.CommandTypeSets
{
    /// <summary>
    /// Lists the credential protection stereotypes together with the commands that look up
    /// credentials and passwords.
    /// </summary>
    public class CredentialCommandTypeSet : ITypeSet
    {
        /// <summary>
        /// Returns the cached array, so repeated calls allocate nothing and keep the same order.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;

        /// <summary>
        /// Filled once by the static initializer, with no repeated type.
        /// </summary>
        static readonly Type[] _types = new Type[]
            {
                typeof(CredentialProtectionStereoType),
                typeof(CurrentUserProtectionStereoType),
                typeof(LocalMachineProtectionStereoType),
                typeof(CmsProtectionStereoType),
                typeof(CredentialCommand),
                typeof(PasswordLookupCommand),
            };
    }
}
