/*
 * Carries the content stream of a keyword index under the fixed document identifier $index. Only
 * Kind, DocumentIdentifier, Content and ContentType return values; every other member throws
 * NotImplementedException, so callers can use this only as a content carrier.
 */
using System;
using System.Collections.Generic;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using QUASADEX.ContentTypes.Applications;
using I = System.IO;

namespace QUASADEX.Catalog.Import.Data {

  internal class KeywordIndexPublication : CatalogImportPublicationBase {

    public KeywordIndexPublication(I.Stream content) {
      // A null stream is rejected here, so Content is never null.
      Content = content ?? throw new NotImplementedException();
    }

    public override object Kind => new KeywordIndexKind();

    public override string Identifier => throw new NotImplementedException();

    public override string PublicationIdentifier => throw new NotImplementedException();

    public override string DocumentIdentifier => @"$index";

    public override IQualifier Anchor => throw new NotImplementedException();

    public override I.Stream Content { get; }

    public override ContentType ContentType => _contenttype;

    public override IEnumerable<object> Items => throw new NotImplementedException();

    public override PublicationDescriptor Descriptor => throw new NotImplementedException();

    public override ICatalogImportPublication GetBasePublication() {
      throw new NotImplementedException();
    }

    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) {
      throw new NotImplementedException();
    }

    /// <summary>
    /// One content type instance is shared by all index publications.
    /// </summary>
    static readonly ContentType _contenttype = new KeywordIndexContentType();
  }
}
