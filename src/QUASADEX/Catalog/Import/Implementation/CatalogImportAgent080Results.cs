/*
 * Keeps a total for each import counter and turns the totals into a CatalogImportResult.
 * ReportCounterIncrement adds one to the named counter under a lock on the dictionary. Result
 * builds a fresh result on every read, copying the counters under the same lock. Counters that
 * were never reported do not appear in the result.
 */
using System.Linq;
using System.Collections.Generic;
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog.Import.Implementation
{
	//=============================================================================
	internal abstract class CatalogImportAgent080Results : CatalogImportAgent070Reporting
	{
		private readonly Dictionary<ImportCounter, int> _counters;
		
		//=====================================================================
		public override CatalogImportResult Result => GetResult();
		
		//=====================================================================
		protected CatalogImportAgent080Results()
		{
			_counters = new Dictionary<ImportCounter, int>();
		}
		
		//=====================================================================
		protected override void ReportCounterIncrement(ImportCounter counter)
		{
			lock (_counters)
			{
				// The first report of a counter creates it at 0 and then increments it to 1.
				if (false == _counters.ContainsKey(counter)) _counters[counter] = 0;
				_counters[counter]++;

				switch (counter)
				{
					case ImportCounter.StreamWriteScheduled:
					case ImportCounter.PublicationWriteScheduled:
						break;
					case ImportCounter.PublicationWriteCompleted:
					case ImportCounter.CatalogAlready:
					case ImportCounter.CatalogInsert:
						break;
					case ImportCounter.AttachmentWrite:
						break;
					case ImportCounter.AttachmentAlready:
						break;
				}
			}
		}
		
		//=====================================================================
		private CatalogImportResult GetResult()
		{
			var result = new CatalogImportResult();
			// ToArray runs inside the lock, so the snapshot is fully copied before other threads
			// can change the counters again.
			lock (_counters) result.Counters = _counters.Select(ConvertCounter).ToArray();
			return result;
		}

		private CatalogImportCounter ConvertCounter(KeyValuePair<ImportCounter,int> a)
		{
			// Each counter is exposed under its enum member name with its current total.
			return new CatalogImportCounter
			{
				Counter = a.Key.ToString(),
				Value = a.Value
			};
		}
	}
}
