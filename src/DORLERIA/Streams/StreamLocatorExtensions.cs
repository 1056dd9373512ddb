using System.Collections.Generic;

namespace DORLERIA.Streams
{
    public static class StreamLocatorExtensions
    {
        /// <summary>
        /// A locator over the same (frozen) segments, content key and length, read from the given
        /// repositories instead of the locator's own.
        /// </summary>
        public static IStreamLocator WithRepositories(this IStreamLocator locator, IEnumerable<IRepositoryLocator> repositories)
            => StreamLocator4252.CreateLocator(locator.Segments, repositories, locator.ContentKey, locator.ContentLength);
    }
}
