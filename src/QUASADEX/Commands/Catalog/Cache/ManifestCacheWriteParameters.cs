using Common;
using System;
using System.IO;
namespace QUASADEX.Commands.Catalog.Cache
{
    /// <summary>
    /// Serialization-syntax container for the parameters required to write to 
    /// the catalog manifest cache.
    /// </summary>
    [SyntaxSpecification(@"
        {
            FILE NamespacePathSpecifier . Content = $ .
        |
            FROM ICommandWithResult . Content = $ .
        |
            identifier-with-suffix . Content = Translate($) .
        |
            number . Content = MakeLong($) .
        }
    ")]
    public class ManifestCacheWriteParameters
    {
        /// <summary>
        /// Gets/sets the content
        /// </summary>
        public object Content;

        /// <summary>
        /// Gets/sets the publication time
        /// </summary>
        public DateTime PublicationTime;

        /// <summary>
        /// Gets/sets the expiration time
        /// </summary>
        public DateTime ExpirationTime;

        /// <summary>
        /// Gets/sets the failover time
        /// </summary>
        public DateTime FailoverTime;

        /// <summary>
        /// Gets the stream generator associated with the content
        /// </summary>
        public Func<Stream> GetContent;
    }
}
