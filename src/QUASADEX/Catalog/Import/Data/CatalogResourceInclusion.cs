/*
 * Wraps an original publication as a resource included by the publication with the given id. It
 * overrides the publication id, always reports attachments, and anchors itself with a qualifier
 * combined from the publication and document ids.
 */
using System.Linq;
using QUASADEX.Catalog.Implementation;
using QUASADEX.Commands.Catalog;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;


namespace QUASADEX.Catalog.Import.Data {
  internal class CatalogResourceInclusion : CatalogRePublication {

    public CatalogResourceInclusion(string pubid, ICatalogImportPublication original) : base(original) {
      // Must be set before the anchor is built, because the anchor reads PublicationIdentifier,
      // which returns this field; set afterwards, the anchor would get null for the publication
      // part.
      _pubid = pubid;
      // Anchor joins publication and document id, e.g. "p1" and "img/a.png".
      _qualifier = new[] {PublicationIdentifier, DocumentIdentifier}
                    .Select(e => new KeywordQualifier(e))
                    .CombineURISequence();
    }


    /// <summary>
    /// Built as "publication:document", e.g. "p1:img/a.png".
    /// </summary>
    public override string Identifier => PublicationIdentifier +@":" + DocumentIdentifier;

    public override string PublicationIdentifier => _pubid;

    public override object Kind => new ResourceInclusionKind();

    public override IQualifier Anchor => _qualifier;

    public override bool HasAttachments => true;

    private readonly IQualifier _qualifier;
    private readonly string     _pubid;

  }
}
