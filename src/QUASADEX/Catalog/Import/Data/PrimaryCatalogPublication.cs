/*
 * Represents an original source document as a catalog publication whose content comes from a
 * stream factory. The constructor derives one id from the publication and document ids and reuses
 * it as the identifier, the anchor and the descriptor's single publication key item. Content is
 * read lazily once. Rendering parameters accumulate through AddRenderingParameter, and
 * GetEncodedPublication caches the first encoder result.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;
using I = System.IO;

namespace QUASADEX.Catalog.Import.Data {
  internal class PrimaryCatalogPublication : CatalogImportPublicationBase {

    public PrimaryCatalogPublication(Func<I.Stream> content, string pubid, string docid, ContentType ctype) {
      _pubid = pubid;
      _docid = docid;
      _contenttype = ctype;

      // Id shape "pub:doc.html", e.g. "p1" and "intro" give "p1:intro.html"; it is also the anchor
      // and publication key.
      _id = _pubid + @":" + _docid + @".html";
      _qualifier = new KeywordQualifier(_id);
      // Content factory runs once on first read; the stream is then shared.
      _content = new Lazy<I.Stream>(content);
      // Overrides the passed content type, so primary publications always report HTML.
      _contenttype = new ContentTypes.Text.HtmlContentType();
      // The descriptor starts with exactly one item, the publication key for the id. Items and
      // Descriptor expose this same list, so later additions made through Descriptor also show in
      // Items.
      _pd = new PublicationDescriptor();
      _pd.Items.Add(new PublicationKeyElement(_id));
      _renderparameters = new List<object>();
    }

    public override object Kind => new OriginalDocumentPublicationKind();

    public override string Identifier => _id;

    public override string PublicationIdentifier => _pubid;

    public override string DocumentIdentifier => _docid;

    public override IQualifier Anchor => _qualifier;

    public override I.Stream Content => _content.Value;

    public override ContentType ContentType => _contenttype;

    public override IEnumerable<object> Items => _pd.Items;

    public override PublicationDescriptor Descriptor => _pd;

    public override bool HasAttachments => true;
    
    public override string ToString() {
      return GetType().Name + @"(" + DocumentIdentifier + @")";
    }

    /// <summary>
    /// Returns the live list rather than a copy, so parameters added later through
    /// AddRenderingParameter also appear to callers already holding it.
    /// </summary>
    public override IEnumerable<object> GetRenderingParameters() {
      return _renderparameters;
    }

    public void AddRenderingParameter(object argument) {
      _renderparameters.Add(argument);
    }

    public override ICatalogImportPublication GetBasePublication() {
      return this;
    }

    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> fun) {
      if (_encoded == null) {
        // Encodes once and caches; later calls ignore the passed function.
        _encoded = fun(this);
      }
      return _encoded;
    }

    private readonly IQualifier                    _qualifier;
    private readonly string                        _id, _pubid, _docid;
    private readonly Lazy<I.Stream>                _content;
    private readonly ContentType                   _contenttype;
    private readonly PublicationDescriptor         _pd;
    private readonly List<object>                  _renderparameters;
    /// <summary>
    /// Not readonly because GetEncodedPublication fills it on its first call. If the function
    /// returns null, the next call runs the function again.
    /// </summary>
    private QUASADEX.Interfaces.ICatalogImportPublication _encoded;

  }
}
