/*
 * Gives the CRSerializer base a type collection built from CredentialDataTypeSet, so
 * CredentialFactory can turn stored credential content back into a CredentialDescriptor.
 */
using Common;
using QUASADEX.Commands;
using QUASADEX.Security.Configuration;
using QUASADEX.Serialization;


namespace QUASADEX.Security.Credentials
{
	/// <summary>
	/// Deserializes only the types in CredentialDataTypeSet.
	/// </summary>
	internal class CredentialDataSerializer : CRSerializer
	// ===================================================
	{
		public CredentialDataSerializer()
			: base(new SerializationTypeCollection(new CredentialDataTypeSet()))
		{
		}
	}
}
