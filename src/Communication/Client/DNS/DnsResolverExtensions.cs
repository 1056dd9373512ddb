/*
 * Fluent helpers that write a server address, or an address and port, into a resolver's settings
 * in place and return the same instance.
 */
namespace Communication.Client.DNS
{
  using System;
  using System.Net;

  using Communication.Interfaces;

  /// <summary>Provides resolver extensions.</summary>
  public static class DnsResolverExtensions
  {
    public static IDnsResolver WithServerAddress(this IDnsResolver r, IPAddress ip)
    {
      if (ip != null)
      {
        if (r is IDnsResolverSettings settings)
        {
          settings.ServerAddress = ip;
        }
        else
        {
          throw new NotSupportedException("E2778-06: DNS resolver [" + r + "] does not support settings.");
        }
      }

      return r;
    }

    /// <summary>
    /// A null endpoint leaves the resolver unchanged. Otherwise a resolver without settings throws
    /// NotSupportedException, and the port is copied as given, including 0.
    /// </summary>
    public static IDnsResolver WithServerEndPoint(this IDnsResolver resolver, IPEndPoint ep)
    {
      if (ep != null)
      {
        if (resolver is IDnsResolverSettings settings)
        {
          settings.ServerAddress = ep.Address;
          settings.ServerPort = ep.Port;
        }
        else
        {
          throw new NotSupportedException("E2778-07: DNS resolver [" + resolver + "] does not support settings.");
        }
      }

      return resolver;
    }
  }
}
