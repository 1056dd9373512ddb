/*
 * Provides DNS lookups on top of the transact resolver: subclasses implement Transact, and each
 * lookup wraps Transact in a new DnsClientMethods instance.
 */
using System.Collections.Generic;
using System.Linq;
using Communication.Interfaces.DNS;

namespace Communication.Client.DNS.Implementation.Resolver {

  public abstract class DnsResolver0Z
    : DnsResolver05Transact

  {

    public abstract DnsResponse Transact(DnsRequest request);

    public IEnumerable<object> GetHostAddresses(string hostname) {
      // ToList copies the results into a list before returning.
      return new DnsClientMethods(Transact).GetHostAddresses(hostname).ToList();
    }

    public IEnumerable<string> GetMailExchangerNames(string dnsdomain) {
      return new DnsClientMethods(Transact).GetMailExchangerNames(dnsdomain).ToList();
    }

    public IEnumerable<DnsServiceRecord> GetServiceRecords( string domain, string servicename, string protocol ) {
      // Unlike the two lookups above, this result is returned without a ToList copy. The single
      // protocol is passed as a one-element array.
      return new DnsClientMethods(Transact).GetServiceRecords(domain, servicename, new[] { protocol });
    }

  }

}
