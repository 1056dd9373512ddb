using Common;

namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// Localizes the search result to local storage and session
    /// </summary>
    public class PublicationResultBucket
    {
        /// <summary>
        /// Pairs a search result with its local binding; the constructor is internal, so only this
        /// assembly creates buckets.
        /// </summary>
        public PublicationBinding Binding { get; }
        public PublicationResult Publication { get; }
        internal PublicationResultBucket(
            PublicationBinding binding, 
            PublicationResult publication)
        {
            Binding = binding;
            Publication = publication;
        }
    }
}
