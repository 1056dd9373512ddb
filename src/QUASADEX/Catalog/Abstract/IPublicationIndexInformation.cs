/*
 * One publication's index data: its content stream, its items, and a count for each keyword
 * string.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System.Collections.Generic;
    using System.IO;

    public interface IPublicationIndexInformation
    {
        Stream Content { get; }
        IEnumerable<object> Items { get; }

        IReadOnlyDictionary<string, long> Keywords { get; }
    }
}
