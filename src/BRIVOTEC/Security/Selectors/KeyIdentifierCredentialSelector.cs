/*
 * Matches credential selection parameters whose key identifier equals the given one by ordinal
 * comparison; two null identifiers also match.
 */
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Selectors
{
    internal class KeyIdentifierCredentialSelector : ICredentialSelector
    {
        public string KeyIdentifier { get; }

        public KeyIdentifierCredentialSelector(string keyid)
        {
            KeyIdentifier = keyid;
        }

        public bool IsMember(CredentialSelectionParameters argument)
        {
            return KeyIdentifier == argument.KeyIdentifier;
        }
    }
}
