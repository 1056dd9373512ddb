/*
 * Wraps a plain resource file from the import folder as a publication. The relative path serves as
 * the document identifier, and the content type and stream are returned exactly as they were
 * passed in. The publication carries no identifiers, anchor, descriptor or items, and it acts as
 * its own base publication. GetEncodedPublication throws NotImplementedException.
 */
using System;
using System.Collections.Generic;
using System.IO;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;

using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;

using QUASADEX.ContentTypes.Applications;
using QUASADEX.ContentTypes.Image;
using QUASADEX.ContentTypes.Text;
using QUASADEX.Commands.Publication.Elements;

namespace QUASADEX.Catalog.Import.Data {
  internal class CatalogResourcePublication : CatalogImportPublicationBase {


    public CatalogResourcePublication(string relativepath, ContentType contenttype, Stream content) {
      _docid = relativepath;
      _contenttype = contenttype;
      _content = content;
    }


    public override object Kind => new ResourcePublicationKind();

    public override string Identifier => null;

    public override string PublicationIdentifier => null;

    public override string DocumentIdentifier => _docid;

    public override IQualifier Anchor => null;

    public override Stream Content => _content;

    public override ContentType ContentType => _contenttype;

    /// <summary>
    /// Returns a new empty array on each read, so callers see no items rather than null.
    /// </summary>
    public override IEnumerable<object> Items => new object[] { };

    public override PublicationDescriptor Descriptor => null;

    public override ICatalogImportPublication GetBasePublication() {
      return this;
    }

    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) {
      throw new NotImplementedException();
    }

    private readonly string      _docid;
    private readonly ContentType _contenttype;
    private readonly Stream      _content;
  }
}
