/*
 * Builds keyword index publications from the keywords carried by microdata publications.
 * CollectKeywords numbers each distinct microdata once and records, for each keyword (ignoring
 * case), the set of numbers of the publications that carry it. When the agent enters the Indexing
 * state, the collected map is cut into chunks of at most KeywordCountLimit keywords. Each chunk is
 * encoded into one index publication, and each keyword in the chunk gets a
 * CatalogKeywordPublication pointing at that index. All index publications are scheduled for
 * writing before any keyword publication, and a ContinueEvent is queued last.
 */
namespace QUASADEX.Catalog.Import.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using Common;
	using QUASADEX.Catalog.Abstract;
	using QUASADEX.Catalog.Import.Data;
	using QUASADEX.Catalog.Keywords;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Content.Specifiers;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Publication.Elements;
	using QUASADEX.ContentTypes.Applications;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Serialization;
	using QUASADEX.StereoTypes;

	/**
	 * ImportAgent keyword index generation.
	 */
	internal abstract class CatalogImportAgent041Keywords : CatalogImportAgent040Write
	{
		/**
		 * Keyword index map
		 */
		private readonly Dictionary<string, KeywordInformation> _keywordmaps;

		/// <summary>
		/// Microdata to index number; together with _publications this forms a two-way mapping that
		/// RegisterMicroData keeps in step.
		/// </summary>
		private readonly Dictionary<CatalogMicroDataPublication, Int32> _publicationindexes;
		/// <summary>
		/// Number to microdata, so stored keyword numbers can be turned back into publications;
		/// numbers run from 0 to count-1 with no gaps.
		/// </summary>
		private readonly SortedList<Int32, CatalogMicroDataPublication> _publications;
		/// <summary>
		/// Grows by one for each index publication generated and is never reset, so each chunk gets
		/// a distinct key suffix.
		/// </summary>
		private Int32 _sectionindex;
		private readonly object _syncroot = new object();

		/**
		 * C-tor: initialize members
		 */
		public CatalogImportAgent041Keywords()
		{
			// Case-insensitive keys, so "Apple" and "apple" share one entry.
			_keywordmaps = new Dictionary<string, KeywordInformation>(StringComparer.InvariantCultureIgnoreCase);
			_publicationindexes = new Dictionary<CatalogMicroDataPublication, Int32>();
			_publications = new SortedList<Int32, CatalogMicroDataPublication>();
		}

		/**
		 * If next state is Indexing then generate keyword index
		 */
		protected override void OnStateChanged(StateBase sold, StateBase snew)
		{
			base.OnStateChanged(sold, snew);
			// Runs after the base handler, and only on entering Indexing.
			if(snew is Indexing)
				GenerateKeywordMapPublications();
		}

		/**
		 * Collect keywords embedded in microdata
		 */
		protected override void CollectKeywords(CatalogMicroDataPublication microdata)
		{
			// A publication without keywords is not registered, so it never receives an index
			// number.
			if(!microdata.Keywords.Any())
			{
				Warning("W3411-07: keyword index publication [" + microdata + "] does not contain any keywords, not included.");
				return;
			}
			// The one lock guards the keyword map and both registration maps, which
			// GenerateKeywordMapPublications also reads.
			lock(_syncroot)
			{
				Int32 pi = RegisterMicroData(microdata);
				// Only the keyword text is used; the Int64 value is ignored here.
				foreach(KeyValuePair<string, Int64> keyword in microdata.Keywords)
				{
					string word = keyword.Key;
					KeywordInformation ki;
					if(!_keywordmaps.TryGetValue(word, out ki))
					{
						ki = new KeywordInformation(this);
						_keywordmaps.Add(word, ki);
					}
					// HashSet, so a publication is recorded once per keyword even if it lists that
					// word twice in different case.
					ki.Items.Add(pi);
				}
			}
		}

		/**
		 * Return index-number for microdata registered through Register method
		 */
		private Int32 RegisterMicroData(CatalogMicroDataPublication microdata)
		{
			if(!_publicationindexes.TryGetValue(microdata, out Int32 i))
			{
				// The next number equals the current count; for example, the third new microdata
				// gets 2.
				i = _publicationindexes.Count;
				_publicationindexes.Add(microdata, i);
				_publications.Add(i, microdata);
			}
			return i;
		}

		/**
		 * Lookup microdata from index registered with Register method
		 */
		private IPublicationIndexInformation LookupPublication(Int32 index)
		{
			// Throws KeyNotFoundException for a number that RegisterMicroData never handed out.
			return _publications[index];
		}

		/**
		 * Generate Keyword Indices list
		 */
		private void GenerateKeywordMapPublications()
		{
			List<KeywordIndexPublication> li = new List<KeywordIndexPublication>();
			List<ICatalogImportPublication> lk = new List<ICatalogImportPublication>();
			lock(_syncroot)
			{
				IEnumerator<KeyValuePair<string, KeywordInformation>> e = _keywordmaps.GetEnumerator();
				// The outer MoveNext positions the enumerator on the first keyword of a new chunk.
				while(e.MoveNext())
				{
					Dictionary<string, IKeywordPublications> xkeywordmap = new Dictionary<string, IKeywordPublications>();
					do
					{
						KeyValuePair<string, KeywordInformation> kp = e.Current;
						xkeywordmap.Add(kp.Key, kp.Value);
					}
					while((xkeywordmap.Count < KeywordCountLimit) && e.MoveNext());
					KeywordIndexPublication xdesc = GenerateIndexPublication(xkeywordmap);
					li.Add(xdesc);
					foreach(string keyword in xkeywordmap.Keys)
					{
						lk.Add(new CatalogKeywordPublication(xdesc, keyword, 1.0));
					}
					TraceConditional(true, LogSeverity.Debug, "R3388-03: catalog keyword index generated from " + xkeywordmap.Count + " keywords and " + xkeywordmap.Values.Sum(k => k.Publications.Count()) + " publications encoded " + xdesc.Content.Length + " bytes.");
				}
			}
			// Writes are scheduled outside the lock, and only after every chunk has been built.
			foreach(KeywordIndexPublication element in li)
				ScheduleWrite(element);
			foreach(ICatalogImportPublication element in lk)
				ScheduleWrite(element);
			// Queued even when there were no keywords and nothing was written.
			QueueEvent(new ContinueEvent());
		}

		/**
		 * Generate completed index-publications
		 */
		private KeywordIndexPublication GenerateIndexPublication(Dictionary<string, IKeywordPublications> map)
		{
			PublicationCreateCommand nd = new PublicationCreateCommand();
			nd.Storage = Destination;
			nd.Actor = Signer;
			// The post-increment gives each chunk's publication a distinct key.
			nd.Items.Add(new PublicationKeyElement("R3406-07:TODO:KeywordIndexPublicationKey:" + _sectionindex++));
			nd.Items.Add(new StereoTypeElement(new KeywordIndexKind()));
			ApplicationContentElement ce = new ApplicationContentElement();
			ce.Content = new KeywordIndexGenerator().WithIndex(map).Encode();
			nd.Items.Add(ce);
			Target.ExecuteExtract(out IPublicationRecord xpr, nd);
			PublicationDescriptor pd = xpr.GetPublicationDescriptor();
			QUASADEXWriter writer = new QUASADEXWriter();
			// Canonical output, as in the descriptor encoding in CatalogImportAgent050Encoding.
			writer.Canonical = true;
			EC.Target.CreateSerializer().Serialize(pd, writer);
			Stream stream = writer.GetOutput();
			KeywordIndexPublication rslt = new KeywordIndexPublication(stream);
			return rslt;
		}

		/**
		 * IKeywordPublications helper implementation
		 */
		private class KeywordInformation : IKeywordPublications
		{
			protected CatalogImportAgent041Keywords Parent { private set; get; }
			/// <summary>
			/// Evaluated lazily: each enumeration maps the stored numbers back through the parent's
			/// LookupPublication.
			/// </summary>
			public IEnumerable<IPublicationIndexInformation> Publications { get { return Items.Select(Parent.LookupPublication); } }
			public HashSet<Int32> Items = new HashSet<Int32>();
			public KeywordInformation(CatalogImportAgent041Keywords parent)
			{ Parent = parent; }
		}
	}
}
