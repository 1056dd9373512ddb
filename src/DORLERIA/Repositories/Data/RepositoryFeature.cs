/*
 * Bit-flag values for repository catalog kinds, where People and Publications are aliases.
 */
namespace DORLERIA.Repositories.Data {
	public enum RepositoryFeature {
		IsUserCatalog = 1,
		IsPublicationCatalog = 1 << 1,
		None = 0,
		People = IsUserCatalog,
		Publications = IsPublicationCatalog,
	}
}
