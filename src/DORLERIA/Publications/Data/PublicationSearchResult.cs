namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// Defines the result details of a publication resolver query.
    /// </summary>
    public class PublicationSearchResult
    {
        /// <summary>
        /// Gets or sets the location returning the search.
        /// </summary>
        public string Location;

        /// <summary>
        /// Gets or sets the matching publication records.
        /// </summary>
        public PublicationRecord[] Publications;

        /// <summary>
        /// Manifest headers of the matches, if any. ConvertSearchResult does not read them.
        /// </summary>
        public PublicationManifestHeader[] Manifests;
    }
}
