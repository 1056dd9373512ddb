using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Processing;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// Defines the behavior of a request object with respect to its membership within an Access Control
	/// entry.
	/// </summary>
	public interface ICredentialSelector
    {
        /// <summary>
        /// Determine whether an entity is a member.
        /// </summary>
        bool IsMember(CredentialSelectionParameters argument);
    }
}
