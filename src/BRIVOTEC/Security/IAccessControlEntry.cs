using System;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// Interface for an instance holding an Access Control Entry.
	/// </summary>
	public interface IAccessControlEntry
    {
		/// <summary>
		/// List of permissions associated with the ACE.
		/// </summary>
		String[] Permissions { get; }
		/// <summary>
		/// Attached request selector instance.
		/// </summary>
		ICredentialSelector? Selector { get; }
	}
}
