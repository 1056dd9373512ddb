/*
 * Exposes one microdata element of a document as an HTML fragment publication with keyword
 * qualifiers. Keywords start from the element's keywords properties and can be extended through
 * AddKeyword. The keyword collection built from them becomes the single item. Content is the
 * outerhtml of the about property, encoded as UTF-8. All derived values are computed lazily on
 * first access and then stay fixed, so keywords must be added before Items or the qualifier is
 * first read.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Common;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication.Elements;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes;

using Serialization.MicroData;

namespace QUASADEX.Catalog.Import.Data {
  using Catalog.Abstract;


  internal partial class CatalogMicroDataPublication : CatalogRePublication, IPublicationIndexInformation {

    public CatalogMicroDataPublication(ICatalogImportPublication original, MicroDataElement me, string fragmentkey) : base(original) {
      ME           = me ?? throw new ArgumentNullException();
      FragmentKey  = fragmentkey;
      // Each Lazy defers its work until the first read and then caches the result; Keywords is the
      // only one changed afterwards, through AddKeyword.
      _keywords    = new Lazy<Dictionary<string, long>>(ValidateKeywords);
      _choicequalifier = new Lazy<KeywordCollection>(CreateChoiceQualifier);
      _contentstream = new Lazy<Stream>(CreateContentStream);
      _items       = new Lazy<object[]>(() => GetItems().ToArray());
      _abouthtml = new Lazy<string>(ValidateAboutHtml);
    }


    private readonly Lazy<Dictionary<string, long>> _keywords;
    private readonly Lazy<KeywordCollection>        _choicequalifier;
    private readonly Lazy<Stream>                   _contentstream;
    private readonly Lazy<object[]>                 _items;
    private readonly Lazy<string>                   _abouthtml;


    protected string AboutHtml => _abouthtml.Value;

    protected MicroDataElement ME { get; }

    public override object Kind => new MicroDataPublicationKind();

    public override Stream Content => _contentstream.Value;

    public override ContentType ContentType => new ContentTypes.Text.HtmlContentType();

    public ICatalogImportPublication Encoded => _encoded;

    protected Func<ICatalogImportPublication, ICatalogImportPublication> Encoder { get; }

    public string FragmentKey { get; }

    public IReadOnlyDictionary<string, long> Keywords => _keywords.Value;

    protected KeywordCollection Qualifier => _choicequalifier.Value;
      
    public override IEnumerable<object> Items => _items.Value;

    /// <summary>
    /// Index consumers see the items of the encoded publication, or null before
    /// GetEncodedPublication has run.
    /// </summary>
    IEnumerable<object> IPublicationIndexInformation.Items => Encoded?.Items;

    public override string ToString() {
      return "MICRODATA(" + Original.DocumentIdentifier + ", " + FragmentKey + ")";
    }

    private string ValidateAboutHtml() {
      string abouthtml = null;
      // Only the first about property is used; without one, AboutHtml is null and Content is null
      // as well.
      var about = ME.Properties?.Where(p => p.itemprop == @"about").FirstOrDefault();
      if (about != null) {
        abouthtml = about.outerhtml;
      }
      return abouthtml;
    }

    private Dictionary<string, long> ValidateKeywords() {
      var insert = new Dictionary<string, long>();
      if (ME.Properties != null) {
        var props = ME.Properties.Where(p => p.itemprop == @"keywords");            
        foreach (var p in props) {
          // Every keywords property gets score 1, and repeated texts collapse into one entry.
          insert[p.text] = 1;
        }
      }
      return insert;
    }

    public void AddKeyword(string wtext, long score) {
      // Replaces the score of an existing keyword; for example, a microdata keyword with score 1
      // that the index lists with score 7 ends up at 7.
      _keywords.Value[wtext] = score;
    }

    public override ICatalogImportPublication GetEncodedPublication(Func<ICatalogImportPublication, ICatalogImportPublication> encoder) {
      // Runs the encoder on this publication once and caches the result for later calls.
      return _encoded ?? (_encoded = encoder(this));
    }

    private KeywordCollection CreateChoiceQualifier() {
      var qs = Keywords.Select(ConvertToKeywordQualifier).ToArray();
      var k = new KeywordCollection().WithKeywords(qs);
      return k;
    }

    /// <summary>
    /// The fragment publishes its keyword choice qualifier as its only item.
    /// </summary>
    private IEnumerable<object> GetItems() {
      yield return Qualifier;
    }

    private IQualifier ConvertToKeywordQualifier(KeyValuePair<string, long> pair) {
      // The keyword text becomes the qualifier, with its score passed as the first argument.
      return new KeywordQualifier(pair.Value, pair.Key);
    }

    private Stream CreateContentStream() => AboutHtml != null ? new MemoryStream(AboutHtml.ToUTF8()) : null;

  }
}
