/*
 * Builds recursive DNS queries for address, mail exchanger and service lookups and hands each one
 * to the transact delegate supplied at construction. It then picks the typed answers out of the
 * response. Every query takes its transaction ID from a counter shared by all instances. The
 * delegate alone decides how a request travels and what comes back.
 */
namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading;

  using Common;

  using Communication.Client.DNS.Exceptions;
  using Communication.Interfaces.DNS;
  using Communication.Interfaces.DNS.Abstract;
  using Communication.Interfaces.DNS.Query;
  using Communication.Interfaces.DNS.Records;

  /// <summary>Provides a baseline method for DNS clients to make queries.</summary>
  internal class DnsClientMethods
  {
    public DnsClientMethods(TransactMethod transact)
    {
      // A null delegate is rejected here, so every query method can call Transact without checking
      // it.
      Transact = transact ?? throw new ArgumentNullException();
    }

    public delegate DnsResponse TransactMethod(DnsRequest request);

    /// <summary>Gets the method that will transact a DNS request-response.</summary>
    public TransactMethod Transact { get; }

    public bool Verbose
    {
      // Tracing enabled for the runtime type turns verbose output on even after the flag was set
      // to false.
      get => _verbose || ClassTrace.IsTraceEnabled(GetType());
      set => _verbose = value;
    }

    /// <summary>
    /// As an iterator, this sends nothing until the result is first enumerated, and each new
    /// enumeration sends a fresh request. Answers that are not address records, or that carry a
    /// null address, are dropped.
    /// </summary>
    public IEnumerable<object> GetHostAddresses(string hostname)
    {
      var request = CreateRequest();
      request.Questions = new Question[] { new Question(hostname, DnsType.A, DnsClass.INET) };
      request.Flags = DnsFlags.RD;
      // The static counter is shared by all instances, and the cast keeps only its low 16 bits, so
      // an increment to 65536 sends ID 0.
      request.TransactionID = (ushort)Interlocked.Increment(ref _requestsequence);

      var response = Transact(request);

      foreach (var answer in response.Answers)
      {
        var address = answer as DnsAddressRecord;
        if (address != null && address.Address != null)
        {
          yield return address.Address;
        }
      }
    }

    public IEnumerable<string> GetMailExchangerNames(string dnsdomain)
    {
      var request = CreateRequest();
      request.Questions = new Question[] { new Question(dnsdomain, DnsType.MX, DnsClass.INET) };
      request.Flags = DnsFlags.RD;
      request.TransactionID = (ushort)Interlocked.Increment(ref _requestsequence);

      var response = Transact(request);

      // order by priority and return names
      var result = response.Answers.OfType<MX>().OrderBy(mx => mx.Priority).Select(mx => mx.ServerName).ToArray();

      // A domain without MX answers yields an empty array, and the warning is logged only when
      // verbose. Because OrderBy is stable, equal priorities keep the order of the answers.
      if (result.Any() == false)
      {
        if (Verbose)
        {
          Log.CreateWarning()
            .WithHeader("W2648-09: DNS resolver did not find any MX records for domain " + dnsdomain.Quote() + ".")
            .Submit();
        }
      }

      return result;
    }

    public IEnumerable<DnsServiceRecord> GetServiceRecords(string dnsdomain, string srvname, params string[] protocols)
    {
      var result = new List<DnsServiceRecord>();
      // The check runs before any request is built. With protocols "tcp" and "udp", the request
      // carries two questions.
      if (protocols.Any() == false)
      {
        throw new ArgumentException("E5164-04: DNS client missing protocols parameter.");
      }

      var request = CreateRequest();
      // The questions are a deferred query, evaluated whenever the request enumerates them. For
      // example, srvname "sip", protocol "tcp" and domain "example.com" give
      // "_sip._tcp.example.com".
      request.Questions = protocols.Select(p => new Question(BuildServiceLookupName(srvname, p, dnsdomain), DnsType.SRV, DnsClass.INET));

      request.Flags = DnsFlags.RD;
      request.TransactionID = (ushort)Interlocked.Increment(ref _requestsequence);

      var response = Transact(request);

      // Only SRV answers become results, in the order the response lists them, and every other
      // record type is passed over.
      foreach (var record in response.Answers)
      {
        var srv = record as SRV;
        if (srv != null)
        {
          var item = new DnsServiceRecord();
          item.Priority = srv.Priority;
          item.Weight = srv.Weight;
          item.Target = srv.Target;
          item.Port = srv.Port;
          result.Add(item);
        }
        else if (record is A || record is AAAA)
        {
          continue;
        }
      }

      return result;
    }

    private string BuildServiceLookupName(string srvname, string p, string dnsdomain) => "_" + srvname + "._" + p + "." + dnsdomain;

    /// <summary>
    /// Each query method replaces this time-based ID with the counter value before sending.
    /// </summary>
    private DnsRequest CreateRequest() => new DnsRequest()
    {
      TransactionID = (ushort)UniqueTimeSource.GetUniqueTime().Ticks
    };

    private static int _requestsequence;
    private bool _verbose;
  }
}
