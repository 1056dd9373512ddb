/*
 * Exposes process performance data as a queryable source registered under "PerformanceMonitor".
 * Query works synchronously and wraps its result in a completed Task. An empty path returns a self
 * description (processor count and GC memory) plus the single "Counters" collection. "Counters"
 * maps each PerformanceStatus from PerformanceMonitor.Instance into a PerformanceStatusMI row,
 * sorted by EventKey.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Statistics;
using MIF.Converters;
using MIF.Data;
using MIF.Logging.Data;
using GC = System.GC;

namespace MIF.Logging
{
	public class MIPerformanceStatistics : MIF.IMISource
	{
		public MIPerformanceStatistics() : base()
		{
			MIManager.Instance.Register(this, new MIF.Data.MISourceParameters() { Key = "PerformanceMonitor" });
		}

		public Task<MIResult> Query(MIQuery query)
		{
			MIResult result;
			var analyzer = new MIQueryAnalyzer(query);
			if (analyzer.NumberOfSegments == 0)
			{
				result = CreateResult()
					.WithRecordSet(GetSelfRS())
					.WithRecordSet(GetCollectionsRS())
					;
			}
			else
			{
				string collectionName = analyzer.Names.First();
				switch (collectionName)
				{
					case "Counters":
						result = GetCounters();
						break;
					default:
						// Unlike MILogCollector, this throws straight out of Query before any Task
						// is created, and nothing here catches it.
						throw new NotSupportedException($"E4125-15: MIFL query {analyzer.Path.Quote()} not supported.");
				}
			}
			// The result is already computed, so the returned Task is complete.
			return Task.FromResult(result);
		}

		protected MIResult CreateResult(string path = null)
		{
			// Origin is the runtime class name. ContainerPath stays null unless a path is passed
			// in.
			var r = new MIResult
			{
				Origin = GetType().Name,
				ContainerPath = path,
			};
			return r;
		}

		private MIRecordSet GetSelfRS()
		{
			var self = new PerformanceMonitorMI
			{
				Implementation = GetType().AssemblyQualifiedName,
				NumberOfProcessors = Environment.ProcessorCount,
				TotalMemory = GetTotalMemory()
			};
			var r = MIRecordSetFactory.CreateSelf(self);
			return r;
		}

		private MIRecordSet GetCollectionsRS()
		{
			var r = MIRecordSetFactory.CreateCollection(
				new MICollection("Counters")
				);
			return r;
		}

		private MIResult GetCounters()
		{
			MIResult result;
			// Sorting by EventKey gives the counter rows a fixed order between queries.
			var mirs = MIRecordSetFactory.Create("Counters", PerformanceMonitor.Instance.GetStatus().OrderBy(s => s.EventKey).Select(ConvertPerformanceData));
			result = CreateResult().WithRecordSet(mirs);
			return result;
		}

		private PerformanceStatusMI ConvertPerformanceData(PerformanceStatus status)
		{
			var r = new PerformanceStatusMI();
			r.EventKey = status.EventKey;
			// The Duration column shows the average duration, not a total.
			r.Duration = status.AverageDuration;
			r.Throughput = status.Throughput;
			r.Count = status.Count;
			return r;
		}

		private long GetTotalMemory()
		{
			// Passing false reads the current estimate without forcing a garbage collection first.
			var result = GC.GetTotalMemory(false);
			return result;
		}
	}
}
