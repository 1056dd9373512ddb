namespace DORLERIA.Manifest
{
	/// <summary>
	/// The member name is used as the root element name when a manifest is created from a kind.
	/// </summary>
	public enum ManifestKind
	{
		Unspecified = 0,
		ApplicationManifest = 1,
		RepositoryManifest = 2,
		RepositoryAdvertisement = 3,
		UserManifest = 4,
		PublicationManifest = 5,
		PrivateFolder = 6,
		ChatConversation = 7,
		SharedFolder = 8,
		PublicationFrame = 9,
		GroupManifest = 10,
		Message = 11,
		Posting = 12,
		DomainManifest = 13,
	}
}
