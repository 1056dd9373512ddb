/*
 * Holds a private static array of six record types: CNAME, A, AAAA, MX, NS and SOA.
 */
using Communication.Interfaces.DNS.Records;

namespace Communication.Interfaces.DNS {

  internal class DnsRecordTypeSet {
    static readonly System.Type[] _types = new[] {typeof(CNAME),typeof(A),typeof(AAAA),typeof(MX),typeof(NS),typeof(SOA) };
  }

}
