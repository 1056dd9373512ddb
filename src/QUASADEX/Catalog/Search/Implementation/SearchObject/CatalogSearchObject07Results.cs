/*
 * Stores search results in a dictionary sorted by PublicationEntry sort keys, so items come out
 * ordered by update time, then by publication key. AccumulateResults expands keyword-index items
 * by searching that index with SearchKey and adds all other items directly. Each add must run
 * inside event processing. GetItems must run outside it: it queues a GetResultItemsEvent and
 * blocks until the handler copies the current items into that event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Interfaces;
using Common;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;

namespace QUASADEX.Catalog.Search.Implementation.SearchObject
{
	internal abstract class CatalogSearchObject07Results : CatalogSearchObject02Catalog
	{
		private readonly SortedDictionary<byte[], PublicationEntry> _items;

		protected override void ProcessGetResultItems(GetResultItemsEvent e)
		{
			// The copy is taken inside event processing, so the caller receives a snapshot that
			// later additions do not change.
			e.Results = _items.Select(u => u.Value.Item).ToArray();
			e.Complete();
		}

		protected override void AccumulateResults(CatalogResultCollection results)
		{
			foreach (var item in results.Items.OfType<CatalogResultItem>())
			{
				if (item.ContentType is KeywordIndexContentType)
				{
					AddResults(Manager.GetKeywordIndex(item).Search(SearchKey));
				}
				
				else
				{
					AddResult(item);
				}
			}
		}

		protected override IEnumerable<CatalogResultItem> GetItems()
		{
			ValidateEventProcessing(false);
			
			var e = QueueEvent(new GetResultItemsEvent());
			
			e.WaitAndValidate();
			
			return e.Results;
		}

		private void AddResults(IEnumerable<CatalogResultItem> items)
		{
			foreach (var item in items)
			{
				AddResult(item);
			}
		}

		private void AddResult(CatalogResultItem item)
		{
			ValidateEventProcessing(true);
			
			// A mismatched anchor only logs W3398-05. The item is still kept if it has a
			// publication key.
			if (item.Anchor != null && !Anchor.Equals(item.Anchor))
			{
				Warning("W3398-05: result [" + item + "] anchor mismatch.");
			}
			
			// Items without a publication or publication key are logged and dropped, because the
			// sort key is built from PublicationKey.
			if (!item.IsPublication || item.PublicationKey == null)
			{
				Warning("W3398-06: result [" + item + "] publication missing, result item ignored.");
			}
			
			else
			{
				var entry = new PublicationEntry(item);
				
				TraceSearchResult("M3409-04: result [" + item.ContentType + "] " + item.ContentKey.Data.To7String() + " score " + item.Score + " ...");
				
				// When a sort key repeats, the first entry is kept. For example, two index hits
				// for the same publication with the same update time give one result.
				if (!_items.ContainsKey(entry.SortKey))
				{
					_items.Add(entry.SortKey, entry);
				}
			}
		}

		protected CatalogSearchObject07Results()
		{
			// A custom comparer is required because byte arrays do not implement IComparable, so
			// the default comparer cannot order these keys.
			_items = new SortedDictionary<byte[], PublicationEntry>(new ByteArrayComparer());
		}
	}
}
