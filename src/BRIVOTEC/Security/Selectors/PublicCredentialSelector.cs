/*
 * Accepts every set of credential selection parameters as a member.
 */
using System;

using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Selectors
{
    internal class PublicCredentialSelector : ICredentialSelector
    {
        public bool AllowAnonymous { get; }

        public PublicCredentialSelector(Boolean allowanonymous = false)
        {
            AllowAnonymous = allowanonymous;
        }

        public bool IsMember(CredentialSelectionParameters argument)
        {
            return true;
        }
    }
}
