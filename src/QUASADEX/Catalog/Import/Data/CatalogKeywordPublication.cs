/*
 * Represents a publication anchored on a single keyword with a score, wrapping the original
 * publication.
 */
using System;
using QUASADEX.Commands.Catalog;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;


namespace QUASADEX.Catalog.Import.Data {

  internal class CatalogKeywordPublication : CatalogRePublication {

    public CatalogKeywordPublication(ICatalogImportPublication original, string keyword, double score) : base(original) {
      _keyword   = keyword;
      _qualifier = new KeywordQualifier(_keyword);
      _score     = score;
    }

    public override IQualifier Anchor => _qualifier;

    public string Keyword => _keyword; 

    public override object Kind => new KeywordPublicationKind();

    /// <summary>
    /// Encodes Original once, wraps the result with this keyword anchor and caches it; later calls
    /// return the cached wrapper and ignore their encoder argument.
    /// </summary>
    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) {
      if (_encoded == null) {
        var opub = encoder(Original);
        _encoded = new CatalogEncodedPublicationWithAnchors(opub, Anchor);
      }
      return _encoded;
    }
    
    public double Score => _score;

    public override string ToString() {
      return "KEYWORD(" + _keyword + ")";
    }

    private readonly IQualifier _qualifier;
    private readonly double _score;
    private readonly string _keyword;
  }
}
