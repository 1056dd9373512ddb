/*
 * Creates resolvers for the DNS manager. Only CreateResolver chooses: it picks the standalone type
 * when the manager's flag is set at call time.
 */
namespace Communication.Client.DNS
{
  using Communication.Interfaces;

  internal class DnsResolverFactory : IDnsResolverFactory
  {
    public IDnsResolver CreateResolver()
    {
      if (DnsManager.UseStandaloneResolver)
      {
        return new StandaloneDnsResolver();
      }
      else
      {
        return new DefaultDnsResolver();
      }
    }

    public IDnsResolver CreateStandaloneResolver() => new StandaloneDnsResolver();

    public IDnsResolver CreateRedundantResolver() => new RedundantDnsResolver();
  }
}
