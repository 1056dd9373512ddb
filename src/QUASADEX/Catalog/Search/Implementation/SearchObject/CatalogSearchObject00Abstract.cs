/*
 * Defines the abstract base of a layered search object. It declares the members that later layers
 * supply: anchor, catalog, accepted content types, manager, search key and result limit. It also
 * declares the handlers for requery, get-results, completion and item-request events. Nested types
 * describe the states (Initial, Searching, Completed, and Failed carrying an exception) and the
 * events that the state-machine layer dispatches. PublicationEntry builds a byte sort key that
 * orders results by update time, then by publication key. PublicationReader enumerates results by
 * calling the parent's GetItems.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.ContentTypes;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Catalog.Search.Implementation.SearchObject
{
	internal abstract class CatalogSearchObject00Abstract : ICatalogSearchObject
	{
		protected  abstract SessionIdentifier Anchor { get; }
		
		protected abstract ICubeStorage Catalog { get; }
		
		protected abstract ContentTypeSet AcceptContentTypes { get; }
		
		protected abstract CatalogSearchManager Manager { get; }
		
		public abstract byte[] SearchKey { get; }
		
		public abstract int ResultCountLimit { get; }



		public override string ToString()
		{
			// The label is the concrete type name plus the anchor's data rendered with To7String.
			// It is used as the prefix in trace and debug lines.
			return GetType().Name + "(" + ((BinaryIdentifier)Anchor).Data.To7String() + ")";
		}
		
		/// <summary>
		/// ShowEvents and ShowSearchResult test the same trace flag, so event tracing and
		/// search-result tracing turn on and off together.
		/// </summary>
		protected bool ShowEvents
			=> typeof(Diagnostics.CatalogSearchObjectTraceFlag).IsTraceEnabled();
		
		protected bool ShowSearchResult
			=> typeof(Diagnostics.CatalogSearchObjectTraceFlag).IsTraceEnabled();

		

		protected abstract void ProcessGetResults(GetResultsEvent e);		
		protected abstract void ProcessCompleted(SearchCompletedEvent e);		
		protected abstract void ProcessRequery(RequeryEvent e);		
		protected abstract void ProcessGetResultItems(GetResultItemsEvent e);		

		public abstract void BeginGetResultItems(Action<CatalogResultItemSource> handler, object context = null);

		
		protected void Warning(string message, params object[] data)
		{
			// The message is passed as an argument to a {0} header, so braces inside the message
			// are not treated as format items. The data is attached separately.
			Log.CreateWarning().WithHeader("{0}", message).WithData(data).Submit();
		}
		
		protected void TraceSearchResult(string message)
		{
			// The label is padded to 30 characters, so lines from different search objects line
			// up.
			if (ShowSearchResult) 
				Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit();
		}
		
		protected abstract void AccumulateResults(CatalogResultCollection results);
		
		protected abstract IEnumerable<CatalogResultItem> GetItems();
		
		protected abstract class SearchObjectState
		{
			public override string ToString()
			{
				return GetType().Name;
			}
		}
		
		protected class Initial : SearchObjectState
		{}
		
		protected class Searching : SearchObjectState
		{}
		
		protected class Completed : SearchObjectState
		{}
		
		/// <summary>
		/// Failed derives from Completed, so a type test for Completed also matches a failed
		/// search.
		/// </summary>
		protected class Failed : Completed
		{
			public Exception Error { get; }
			
			public Failed(Exception error)
			{
				Error = error;
			}
		}

		

		protected class RequeryEvent : SearchObjectEvent
		{}
		
		
		protected class GetResultsEvent : SearchObjectEvent
		{
			public readonly Action<CatalogResultItemSource> Handler;
			
			public readonly object Context;
			
			public GetResultsEvent(Action<CatalogResultItemSource> handler, object context)
			{
				Handler = handler;
				Context = context;
			}
		}

		
		protected class SearchCompletedEvent : SearchObjectEvent
		{
			public readonly CatalogResultCollection Results;
			
			public SearchCompletedEvent(CatalogResultCollection results)
			{
				Results = results;
			}
		}

		
		protected class SearchFailedEvent : SearchObjectEvent
		{
			public readonly Exception Error;
			
			public SearchFailedEvent(Exception error)
			{
				Error = error;
			}

			public override string ToString()
			{
				return base.ToString() + "(" + Error.GetType().Name + ")";
			}
		}
		
		/// <summary>
		/// The caller queues this event and waits on it. The handler fills Results and then
		/// completes the event, which releases the waiting caller.
		/// </summary>
		protected class GetResultItemsEvent : SearchObjectWaitableEvent
		{
			public CatalogResultItem[] Results;
		}

		
		protected abstract class SearchObjectEvent
		{
            public override string ToString() => GetType().Name;
        }

		
		protected abstract class SearchObjectWaitableEvent : WaitableEvent
		{
            public override string ToString() => GetType().Name;
        }

		
		/// <summary>
		/// Wraps a result item together with a sort key that is built once, on first use. The
		/// derived results layer orders and deduplicates entries by this key.
		/// </summary>
		protected class PublicationEntry
		{
            public DateTime UpdateTime => Item.UpdateTime;

			public BinaryIdentifier PublicationKey => Item.PublicationKey;
			
			public byte[] SortKey => _sortkey.Value;
			
			public CatalogResultItem Item { get; }
			
			public PublicationEntry(CatalogResultItem item)
			{
				Item = item;
				_sortkey = new Lazy<byte[]>(ValidateSortKey);
			}
			
			/// <summary>
			/// Key is the 8 bytes of UpdateTime.Ticks in big-endian order,
			/// followed by the publication key bytes. With 2 ticks and key {9}, any
			/// machine gives 00 00 00 00 00 00 00 02 09.
			/// </summary>
			private byte[] ValidateSortKey()
			{
				var ticks = BitConverter.GetBytes(UpdateTime.Ticks);
				// Reversing on little-endian hosts puts the most significant tick byte first. As a
				// result, keys compared byte by byte from the start are ordered by update time
				// before the publication key bytes are compared.
				if (BitConverter.IsLittleEndian)
					Array.Reverse(ticks);
				return ticks.Concat(PublicationKey.Data);
			}

			private readonly Lazy<byte[]> _sortkey;
        }

		
		/// <summary>
		/// Each GetEnumerator call runs the parent's GetItems again, so every enumeration asks the
		/// parent anew instead of reusing an earlier list.
		/// </summary>
		protected class PublicationReader : IEnumerable<CatalogResultItem>
		{
			private readonly CatalogSearchObject00Abstract _parent;
			
			public PublicationReader(CatalogSearchObject00Abstract parent)
			{
				_parent = parent;
			}
			
			public IEnumerator<CatalogResultItem> GetEnumerator()
			{
				return _parent.GetItems().GetEnumerator();
			}
			
			IEnumerator IEnumerable.GetEnumerator()
			{
				return _parent.GetItems().GetEnumerator();
			}
		}
    }
}
