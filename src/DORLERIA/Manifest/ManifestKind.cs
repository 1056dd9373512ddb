/*
 * Names the kinds of manifest as fixed numbers, plus alias names that reuse those numbers.
 */
namespace DORLERIA.Manifest
{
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
		Notification = 14,
		Public = 15,
		Queue = 16,
		Publisher = 17,
		Container = 18,
		Instruction = 19,
		Input = 20,
		Comment = 21,
		Filing = 22,
		Workspace = 23,
		Tag = 24,
		Connection = 25,
		AM = 26,

		// the names callers use for the kinds above
		User = UserManifest,
		Conversation = ChatConversation,
		Shared = SharedFolder,
		Repository = RepositoryManifest,
		Publication = PublicationManifest,
		Group = GroupManifest,
		Application = ApplicationManifest,
		Sharing = SharedFolder,
		UserMessage = Message,
		Undefined = Unspecified,
	}
}
