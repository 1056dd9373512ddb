/*
 * Carries a manifest cache summary (state, location and entry count), rendered through a named
 * HTML converter.
 */
using QUASADEX;
using QUASADEX.Commands;
using QUASADEX.Attributes;
namespace QUASADEX.Commands.Catalog.Cache
{
    [HtmlConverter("CatalogResultToHtmlConverter")]
    public class ManifestSummaryStatus
    {
        public ObjectState State;
        public object CacheLocation;
        public int NumberOfEntries;
    }
}
