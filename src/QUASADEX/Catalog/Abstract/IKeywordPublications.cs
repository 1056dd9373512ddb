/*
 * Exposes the publication index entries that are linked to a keyword.
 */
namespace QUASADEX.Catalog.Abstract
{
    using System.Collections.Generic;

    public interface IKeywordPublications
    {
        IEnumerable<IPublicationIndexInformation> Publications { get; }
    }
}
