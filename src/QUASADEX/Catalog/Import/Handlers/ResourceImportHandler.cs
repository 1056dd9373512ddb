using System.Collections.Generic;
using System.IO;
using System.Linq;

using QUASADEX.Catalog.Import.Data;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;


namespace QUASADEX.Catalog.Import.Handlers {
  internal class ResourceImportHandler : CatalogImportHandlerBase {

    /// <summary>
    /// <see cref="ResourceImportHandler"/> is an import file handler that allows to create a publication form a resource file loaded
    /// from the export folder.
    /// </summary>
    /// <param name="context">
    /// the import context.
    /// </param>
    public ResourceImportHandler(ICatalogImportContext context) : base(context) {
    }

    /// <summary>
    /// Every file routed here becomes one publication keyed by its relative path; the stream is
    /// handed over unread and not disposed here.
    /// </summary>
    public override IEnumerable<ICatalogImportPublication> Import(Stream content, ContentType contenttype, string relativepath) {
      yield return new CatalogResourcePublication(relativepath, contenttype, content);
    }
  }
}
