/*
 * Dispatches an XML file to the import handler registered for its root element. The root's
 * namespace and local name form a content type descriptor, and the context is asked for matching
 * handlers. The first handler type implementing ICatalogImportFileHandler is created with the
 * context and given the rewound stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;

using QUASADEX.Commands.Content;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

using System.Xml;

namespace QUASADEX.Catalog.Import.Handlers {


  internal class XmlImportHandler : CatalogImportHandlerBase {

    /// <summary>
    /// <see cref="XmlImportHandler"/> is an import file handler that determines the xml root element of 
    /// the file and creates an file handler based on the namespace/qname.
    /// </summary>
    /// <param name="context">
    /// the import context
    /// </param>
    public XmlImportHandler(ICatalogImportContext context) : base(context) {
    }

    public override IEnumerable<ICatalogImportPublication> Import(Stream content, ContentType contenttype, string relativepath) {
      ContentTypeDescriptor cth;
      // CloseInput set to false keeps the stream open for the chosen handler; only the root
      // element is read.
      using (var reader = XmlReader.Create(content, new XmlReaderSettings { CloseInput = false })) {
        reader.MoveToContent();
        if (reader.NodeType == XmlNodeType.Element) {
          cth = new ContentTypeDescriptor { NamespaceURI = reader.NamespaceURI,
                                            LocalName    = reader.LocalName};
        } else {
          throw new Exception("XML import found empty document.");
        }
      }
      // Rewinds the stream so the chosen handler reads from the start, which requires a seekable
      // stream.
      content.Position = 0;
      var handlerlist = Context.QueryContentTypeHandlers(cth);

      if (!TryGetImportHandler(handlerlist, out var handler)) {
        throw new Exception($"XML import handler can not process {cth.NamespaceURI.Quote()}, no handler supporting the [ICatalogImportFileHandler] interface was found.");
      }
      return handler.Import(content, contenttype, relativepath);
    }

    private bool TryGetImportHandler(IEnumerable<object> handlerlist, out ICatalogImportFileHandler handler) {
      // Only Type entries are considered; the first one assignable to ICatalogImportFileHandler
      // wins and is constructed through a constructor that takes the context.
      var typ = handlerlist.OfType<Type>()
                           .Where(t => typeof(ICatalogImportFileHandler).IsAssignableFrom(t))
                           .FirstOrDefault();
      
      if (null != typ) {
        handler = (ICatalogImportFileHandler)Activator.CreateInstance(typ, Context);
      } else {
        handler = null;
      }
      return handler != null;
    }
  }
}
