/*
 * Imports a keyword index XML document and attaches its keywords to the microdata publications of
 * the documents it names. Import only loads the XML and queues ProcessKeywords as post-processing,
 * so the keywords are applied after the other publications exist in the context. Each
 * TopicKeywords entry is matched to a document's microdata topics through TryGetTopics. Each
 * acceptable Keyword is then added to every such topic with its score. Keywords found in an
 * embedded exceptions list are skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;

using Common;

using QUASADEX.Catalog.Import.Data;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Publication;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;


namespace QUASADEX.Catalog.Import.Handlers {


  internal class KeywordIndexImportHandler : CatalogImportHandlerBase {

    /// <summary>
    /// <see cref="KeywordIndexImportHandler"/> reads the index.xml file as found in the export folder used
    /// to import into the catalog and adds keyword qualifiers based on the documents referenced by the index.
    /// </summary>
    /// <param name="context">
    /// the import context
    /// </param>
    public KeywordIndexImportHandler(ICatalogImportContext context) : base(context) {
      _dom = new XmlDocument {PreserveWhitespace = true };
      _nm  = new XmlNamespaceManager(_dom.NameTable);
      _nm.AddNamespace("doc", "quasadex:documentation-1591");
      _keywordexceptions = new Lazy<HashSet<string>>(LoadKeywordExceptions);
    }


    private readonly XmlDocument                     _dom;
    private readonly XmlNamespaceManager             _nm;
    private readonly Lazy<HashSet<string>>           _keywordexceptions;


    protected XmlNamespaceManager NM => _nm;

    public override IEnumerable<ICatalogImportPublication> Import(Stream content, ContentType contenttype,
                                                                              string       relativepath) {
      // Import is an iterator, so loading and queueing happen only when the caller enumerates the
      // result; it yields no publications itself.
      _dom.Load(content);
      Context.QueuePostProcessing(this, ProcessKeywords);
      yield break;
    }

    private IEnumerable<ICatalogImportPublication> ProcessKeywords(ICatalogImportContext context) {
      // ToList drives the lazy enumeration to the end, so every AddKeyword call takes effect
      // before post-processing returns.
      var rlst = Enumerate(context).ToList();
      return rlst;
    }

    private IEnumerable<ICatalogImportPublication> Enumerate(ICatalogImportContext context) {
      int numberofitems = 0;

      var xpath = "/doc:KeywordIndex/doc:TopicKeywords";

      foreach (XmlElement entry in _dom.SelectNodes(xpath, NM)) {
        var docid = entry.GetAttribute("id");

        if (TryGetTopics(context, docid, out var topics)) {
          foreach (XmlElement link in entry.SelectNodes("doc:Keyword", NM)) {
            var wtext = link.GetAttribute("Text");

            if (!string.IsNullOrWhiteSpace(wtext) &&
                 ShouldKeywordBePublished(wtext)) {
              // Keywords with blank Text or listed as exceptions are skipped before the score is
              // parsed; a missing or non-numeric Score makes long.Parse throw.
              var score = long.Parse(link.GetAttribute("Score"));
              foreach (var r in ProcessKeywordLink(context, topics, wtext, score)) {
                ++numberofitems;
                yield return r;
              }
            }
          }
        }
      }

      Common.Log.Pimp("M3388-01: keyword index import found {0} items.", numberofitems);
    }

    private bool ShouldKeywordBePublished(string wtext) => !_keywordexceptions.Value.Contains(wtext);

    private bool TryGetTopics(ICatalogImportContext                     context ,
                              string                                   docid   ,
                              out IEnumerable<ICatalogImportPublication> topics) {
      bool hasIssues = false;
      Common.ILogMessageTemplate msghandle = Common.Log.Create(LogSeverity.Debug);
      try {
        // First keeps microdata and primary publications; if neither exists, the warning is
        // submitted from the finally block.
        topics = context.QueryDocumentContentElements(docid)
                           .Where(e => e is CatalogMicroDataPublication ||
                                       e is PrimaryCatalogPublication);
        
        if (!topics.Any()) {
          hasIssues = true;
          msghandle = msghandle.WithSeverity(LogSeverity.Warning)
                                .WithHeader("M2224-08: document {0} has no associated topics.", docid.Quote());
        }

        // Narrows to microdata only; a document with just a primary publication passes the first
        // check but ends here with no topics and returns false.
        topics = topics.Where(e => e is CatalogMicroDataPublication);

        if (!topics.Any()) {
          msghandle = msghandle.WithSeverity(LogSeverity.Warning)
                                .WithHeader("document {0} has no associated microdata.", docid.Quote());
        }

        // Materializes the filtered query, so the later Any and the caller's enumeration do not
        // query the context again.
        topics = topics.ToList();
      }
      finally {
        if (hasIssues) {
          msghandle.Submit();
        }
      }
      return topics.Any();
    }

    private IEnumerable<ICatalogImportPublication> ProcessKeywordLink(ICatalogImportContext                      context ,
                                                                      IEnumerable<ICatalogImportPublication>    topics  ,
                                                                      string                                    keyword ,
                                                                      long                                      score ) {
      foreach (var microdata in topics.OfType<CatalogMicroDataPublication>()) {
        // Adds or overwrites the keyword score on each microdata topic; nothing is yielded, and
        // the effect lands on the topics themselves.
        microdata.AddKeyword(keyword, score);
      }
      yield break;
    }

    private HashSet<string> LoadKeywordExceptions() {
      using (var stream = GetType().Assembly.GetResourceStream(@"KeywordExceptions.txt"))
      using (var reader = new StreamReader(stream)) {
        // Tokens of word characters, hyphens and dots from the embedded KeywordExceptions.txt are
        // lowercased to form the set, which is loaded once on first use.
        return new HashSet<string>(new Regex(@"[\w\d\-_\.]+", RegexOptions.IgnoreCase).Matches(reader.ReadToEnd()).OfType<Match>().Select(e => e.Value.ToLower()));
      }
    }
  }
}
