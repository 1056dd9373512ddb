/*
 * Converts a sequence of catalog result items into a CatalogUriResultCollection under an execution
 * context.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Publication;

namespace QUASADEX.Interfaces
{

public interface ICatalogResultCache
{
    CatalogUriResultCollection ConvertToResultUriCollection(IExecutionContext ec, IEnumerable<CatalogResultItem> resultsource);
}

}
