namespace DORLERIA.Repositories.Data
{
    /// <summary>
    /// Generic parameter base class for service queries.
    /// </summary>
    public class RepositoryQuery
    {
        /// <summary>
        /// If set, the repository must match the location selector.
        /// </summary>
        public string Location;

        /// <summary>
        /// If set, repository is a search repository.
        /// </summary>
        public bool IsSearchRepository;

        /// <summary>
        /// Set a repository feature that is required.
        /// </summary>
        public RepositoryFeature IsFeatureSupported;
    }
}
