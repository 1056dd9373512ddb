/*
 * Adds lookups in the shared static cache to the resolver. Responses are stored by record name. A
 * request is answered from the cache only when it has exactly one question and that name holds
 * matching records or a not-found marker.
 */
namespace Communication.Client.DNS.Implementation.Resolver
{
	using System.Collections.Generic;
	using System.Linq;
	using Common;
	using Communication.Client.DNS.Cache;
	using Communication.Interfaces;
	using Communication.Interfaces.DNS;
	using Communication.Interfaces.DNS.Query;

	public abstract class DnsResolver02Cache : DnsResolver01State, IDnsResolverCache
	{
		public IEnumerable<IDnsNameEntry> Entries => Cache.Entries;

		protected DnsResolver02Cache()
		{
		}

		/// <summary>
		/// A response that says its first question's name does not exist caches a DnsNotFoundItem
		/// under that name, so later lookups of any type return an empty response without going to
		/// the network.
		/// </summary>
		protected void AddToCache(DnsResponse result)
		{
			if (result != null)
			{
				// Each answer is filed under its own name, so one response can fill entries for
				// several names.
				if (result.Answers.Any())
				{
					foreach (var e in result.Answers)
					{
						Cache.AddEntry(e.Name, e);
					}
				}
				else
				{
					var q = result.Questions.FirstOrDefault();
					if (q != null && result.Code == ResponseCode.NameError)
					{
						Cache.AddEntry(q.Name, (object)new DnsNotFoundItem());
					}
				} 
			}
		}
		/// <summary>
		/// The finally block marks the lookup as done and requeues the event even if the lookup
		/// throws, so the transaction goes back through the machine, with Response set only on a
		/// hit.
		/// </summary>
		protected void DispatchToCache(TransactEvent e)
		{
			var request = e.Request;
			
			try
			{
				if (CanBeCached(request, out _))
				{
					TryStatisfyFromCache(request, out e.Response);
				}
			}
			finally
			{
				e.WasCacheLookupPerformed = true;
				QueueEvent(e);
			}
		}

		protected bool TryStatisfyFromCache(DnsRequest request, out DnsResponse response)
		{
			Question question;

			List<DnsRecord> list = null;
			
			response = null;

			if (CanBeCached(request, out question))
			{
				var bundle = Cache.LookupEntry(question.Name);
				// Keeps only records that match the question's type and class; for an A question,
				// AAAA records cached under the same name are skipped.
				foreach (var record in bundle
					.OfType<DnsRecord>()
					.Where(r => r.Type == question.Type && r.Class == question.Class))
				{
					list = list ?? new List<DnsRecord>();
					list.Add(record);
				}
				
				if (list != null)
				{
					response = new DnsResponse();
					response.Questions = request.Questions;
					response.Answers = list;
				}
				else
				{
					// A not-found marker counts as a hit with no answers, so the caller receives
					// an empty response.
					if(bundle.OfType<DnsNotFoundItem>().Any())
					{
						response = new DnsResponse();
                                                response.Questions = request.Questions;
					}
					else
					{
						Trace("query [" + question + "] was not found in cache.");
					}
				}
			}
			else
			{
				Warning("W3198-01: DNS resolver [" + this + "] multiple questions were not cached.");
			}
			return response != null;
		}

		//---------------------------------------------------------------------
		private bool CanBeCached(DnsRequest request, out Question question)
		{
			// Both zero questions and two or more questions fail this test, which leaves question
			// null.
			return (question = request.Questions.Count() == 1 ? request.Questions.First() : null) != null;
		}
	}
}
