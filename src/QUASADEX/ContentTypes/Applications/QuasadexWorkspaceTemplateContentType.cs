/*
 * Workspace template content type identified only by an XML namespace, with no MIME string or
 * extension.
 */
using QUASADEX.Attributes;
using QUASADEX.ContentTypes.Applications;

namespace QUASADEX.ContentTypes.Applications
{
    [XmlNamespaceURI ("quasadex:schema:1866:ui-commanding")]
    public class QuasadexWorkspaceTemplateContentType : ContentType
    {}
}
