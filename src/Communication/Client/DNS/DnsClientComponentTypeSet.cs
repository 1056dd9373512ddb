/*
 * Holds a fixed list of DNS client types (resolvers, a resolver factory, a serializer, record
 * types and a debug formatter) and returns it through ITypeSet.GetTypes.
 */
using Common;
using System;
using System.Collections.Generic;
using Communication.Client;
using Communication.Interfaces.DNS.Serialization;
using Communication.Client.DNS.Diagnostics;
using Communication.Interfaces.DNS;

namespace Communication.Client.DNS
{
    internal class DnsClientComponentTypeSet : ITypeSet
    {
        /// <summary>
        /// Each call returns the same static array, in declaration order.
        /// </summary>
        public IEnumerable<Type> GetTypes() => _types;

        private static readonly Type[] _types =
        {
            typeof(DefaultDnsResolver),
            typeof(StandaloneDnsResolver),
            typeof(RedundantDnsResolver),
            typeof(DnsResolverFactory),
            typeof(DnsSerializer),
            typeof(DnsType),
            typeof(DnsRecordTypeSet),
            typeof(DnsRecordDebugFormatter)
        };
    }
}
