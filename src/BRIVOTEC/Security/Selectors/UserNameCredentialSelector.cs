/*
 * Matches when the qualified name equals the user name, ignoring case by invariant culture rules;
 * a null user name matches only a null qualified name.
 */
using System;

using Common;

using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Selectors
{
    internal class UserNameCredentialSelector : ICredentialSelector
    {
        public string UserName { get; }

        public UserNameCredentialSelector(String username)
        {
            UserName = username;
        }

        public bool IsMember(CredentialSelectionParameters argument)
        {
            return StringComparer.InvariantCultureIgnoreCase.Equals(UserName, argument.QualifiedName);
        }
    }
}
