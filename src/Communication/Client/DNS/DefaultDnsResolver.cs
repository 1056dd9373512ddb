namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;

  using Common;

  using Communication.Client.DNS.Exceptions;
  using Communication.Interfaces;

  /// <summary>Represents the default DNS resolver adapter.</summary>
  [ObjectFactory(0)]
  public class DefaultDnsResolver : IDnsResolver
  {
    /// <summary>Initializes a new DefaultDnsResolver instance.</summary>
    public DefaultDnsResolver()
    {
      // The standalone resolver is built only on the first mail exchanger or service lookup, so
      // host lookups alone never create one.
      _standalone = new Lazy<StandaloneDnsResolver>(CreateStandaloneResolver);
    }

    public System.Net.IPAddress ServerAddress { get; set; }
    public int ServerPort { get; set; }

    private Lazy<StandaloneDnsResolver> _standalone;

    private IDnsResolver StandaloneResolver => _standalone.Value;

    /// <summary>Gets the host addresses for a given host name.</summary>
    public IEnumerable<object> GetHostAddresses(string hostname)
    {
      try
      {
        // Host lookups always go to the platform resolver; ServerAddress and ServerPort do not
        // affect them.
        return System.Net.Dns.GetHostAddresses(hostname);
      }
      catch (Exception e)
      {
        // Any platform failure, including a null or empty host name, is rethrown as a name
        // resolution exception with the original as inner exception.
        throw new DnsNameResolutionException("E2887-29: DNS default resolver failed to resolve " + hostname.Quote() + ".", e);
      }
    }

    /// <summary>Gets the mail exchanger name hosts for a given domain.</summary>
    public IEnumerable<string> GetMailExchangerNames(string dnsdomain) => StandaloneResolver.GetMailExchangerNames(dnsdomain);

    /// <summary>Gets the service records for a given domain.</summary>
    /// <param name="domain">Domain to seek for.</param>
    /// <param name="servicename">Service to seek for.</param>
    /// <param name="protocol">Protocol to use.</param>
    /// <returns>Set of service records for requested service in this domain.</returns>
    public IEnumerable<DnsServiceRecord> GetServiceRecords(string domain, string servicename, string protocol) => StandaloneResolver.GetServiceRecords(domain, servicename, protocol);

    private StandaloneDnsResolver CreateStandaloneResolver()
    {
      var resolver = new StandaloneDnsResolver();
      if (ServerAddress != null)
      {
        resolver.ServerAddress = ServerAddress;
      }

      if (ServerPort != 0)
      {
        resolver.ServerPort = ServerPort;
      }

      return resolver;
    }
  }
}
