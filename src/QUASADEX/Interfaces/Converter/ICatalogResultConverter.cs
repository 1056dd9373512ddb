using System.Collections.Generic;
using QUASADEX.Commands.Catalog.Results;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Converts catalog results from and to the forms the commands use.
    /// </summary>
    public interface ICatalogResultConverter
    {
        CatalogResultItem ConvertToCatalogResult(IExecutionContext ec, Cube.Interface.AttachmentRecord record, ICubeStorage catalog, bool defercontent);

        /// <summary>
        /// Fetches the content a deferred result left out; false when it could not be had.
        /// </summary>
        bool AcquireDeferredContent(IExecutionContext ec, CatalogResultItem item);

        CatalogHtmlResultItem ConvertToHtml(IExecutionContext ec, CatalogResultItem item);

        IEnumerable<CatalogHtmlResultItem> ConvertToHtml(IExecutionContext ec, IEnumerable<CatalogResultItem> items);

        string ConvertToDynamicURI(IExecutionContext ec, CatalogHtmlResultItem item);
    }
}
