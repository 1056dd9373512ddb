namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;

  using Common;

  using Communication.Interfaces;

  /// <summary>Provides limited and advanced functionality found in the HOSTS file.</summary>
  /// <remarks>Intercepts resolution methods which will return HOSTS entries prior to resolving a DNS code.</remarks>
  public static class HostsFileEmulator
  {
    /// <summary>Indicates whether a given name has been translated a single time.</summary>
    private static readonly HashSet<string> _translatedonce = new HashSet<string>();

    /// <summary>Gets the internal host entry map.</summary>
    private static readonly Dictionary<string, HostFileEntry> _map = new Dictionary<string, HostFileEntry>(StringComparer.InvariantCultureIgnoreCase);

    private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(HostsFileEmulator));

    /// <summary>Gets a HOSTS lookup compatible result object instead of throwing an exception.</summary>
    public static HostsFileResult GetEntry(string name)
    {
      bool wasmapped;
      var result = new HostsFileResult();
      result.HostName = name;
      result.AddressList = ResolveHostName(name, out wasmapped).ToArray();
      result.WasMapped = wasmapped;
      return result;
    }

    /// <summary>Set the given hostname to an address.</summary>
    public static void SetHostAddress(string name, IPAddress address)
    {
      lock (_map)
      {
        // Addresses accumulate; setting the same name again adds to the existing set.
        GetHostEntry(name, EntryOrigin.User).Add(address);
      }
    }

    /// <summary>Remove a host name resolution record.</summary>
    public static bool RemoveHostAddress(string name)
    {
      lock (_map)
      {
        // Removes all addresses for the name at once; returns false if it was not set.
        return _map.Remove(name);
      }
    }

    /// <summary>Resolve a host name.</summary>
    /// <returns>Zero or more IP addresses found.</returns>
    public static IEnumerable<IPAddress> ResolveHostName(string hostandport)
    {
      bool wasmapped;
      return ResolveHostName(hostandport, out wasmapped);
    }

    /// <summary>Resolve a host name and optionally setting a value.</summary>
    /// <param name="hostandport">Host name or IP address.</param>
    /// <param name="wasmapped">Set to <b>true</b> if this name has been mapped by us; otherwise false.</param>
    /// <returns>Zero or more IP addresses found.</returns>
    public static IEnumerable<IPAddress> ResolveHostName(string hostandport, out bool wasmapped)
    {
      // Anything after the first colon is dropped, e.g. "host:8080" gives "host"; IPv6 literals are kept whole.
      string hostname = IPAddress.TryParse(hostandport, out IPAddress literal) && literal.AddressFamily == AddressFamily.InterNetworkV6
        ? literal.ToString()
        : hostandport.Split(':').First(); // generalization
      var result = new List<IPAddress>();
      IEnumerable<IPAddress> addresses;
      IDnsResolver resolver = null;

      lock (_map)
      {
        // User entries take precedence over literal addresses and DNS; a matched entry's addresses
        // are copied under the lock.
        if (_map.TryGetValue(hostname, out HostFileEntry addressset))
        {
          result.AddRange(addressset);
        }
      }

      // An existing entry with no addresses counts as unmapped and falls through.
      if (0 < result.Count)
      {
        wasmapped = true;
      }
      else
      {
        // if hostname looks like it is an IP address, copy that into result
        if (IPAddress.TryParse(hostname, out IPAddress ipaddress))
        {
          wasmapped = false;
          result.Add(ipaddress);
        }
        else
        {
          // Resolver failures propagate; an unresolved name otherwise yields an empty list.
          resolver = DnsManager.DefaultResolver;
          addresses = resolver.GetHostAddresses(hostname).OfType<IPAddress>();
          result.AddRange(addresses);
          wasmapped = false;
        }
      }

      if (Verbose)
      {
        if (0 < result.Count)
        {
          Log.Create(LogSeverity.Report)
              .WithHeader("M2938-06: HOSTS query " + hostname.Quote() + (resolver != null ? " using [" + resolver + "]" : null) + " found " + result.Count.ToString() + " items:")
              .WithData(result.ToSeparatorList())
              .WithStackTrace()
              .Submit();
        }
        else
        {
          Log.CreateWarning()
              .WithHeader("M2938-76: HOSTS query " + hostname.Quote() + " unresolved.")
              .WithStackTrace()
              .Submit();
        }
      }

      return result;
    }

    /// <summary>Translates a host name into an IP address using the default resolver.</summary>
    public static Uri TranslateURIHostName(Uri uri)
    {
      IEnumerable<IPAddress> addresses;
      bool wasmapped;

      // IPv4 addresses are ordered first, scoring 1 against 100 for other families.
      addresses = ResolveHostName(uri.Host, out wasmapped).OrderBy(GetAddressPriority);

      if (addresses.FirstOrDefault() is IPAddress ip)
      {
        lock (_translatedonce)
        {
          // Each mapped address is logged at most once over the process lifetime.
          if (wasmapped && _translatedonce.Add(ip.ToString()))
          {
            if (Verbose)
            {
              Log.Network("M2612-11: HFM translated {0} -> {1}.", uri.Host, ip);
            }
          }
        }

        // When nothing resolves, the original URI is returned unchanged.
        uri = UriConverter.TranslateUriHost(uri, ip);
      }
      else
      {
        // fallback to unresolved name
      }

      return uri;
    }

    /// <summary>Gets a snapshot of the host entries map hosting entries defined by configuration or dynamically.</summary>
    /// <exception cref="NotImplementedException">Thrown in all cases. Not implemented.</exception>
    public static Dictionary<string, IPAddress> GetMap()
      => throw new NotImplementedException();

    #region internal

    [DebuggerDisplay("{Origin} ({Count})")]
    private class HostFileEntry : HashSet<IPAddress>
    {
      public HostFileEntry(EntryOrigin origin)
      {
        Origin = origin;
      }

      public EntryOrigin Origin { get; }
    }

    private enum EntryOrigin
    {
      Unspecified,
      Configuration,
      DNS,
      User
    }

    /// <summary>Gets or adds a given host entry in the internal map.</summary>
    /// <param name="name">Name of host to get.</param>
    /// <param name="origin">Entry origin.</param>
    /// <returns>Existing or new entry.</returns>
    private static HostFileEntry GetHostEntry(string name, EntryOrigin origin = EntryOrigin.Unspecified)
    {
      // With Unspecified origin a missing name returns null instead of adding an entry.
      HostFileEntry entry;
      if (_map.TryGetValue(name, out entry) == false)
      {
        if (EntryOrigin.Unspecified < origin)
        {
          entry = new HostFileEntry(origin);
          _map.Add(name, entry);
        }
      }

      return entry;
    }

    /// <summary>Implements a sort key for address entries.</summary>
    private static object GetAddressPriority(IPAddress ip)
    {
      int priority = 100;

      switch (ip.AddressFamily)
      {
        case AddressFamily.InterNetwork: priority = 1; break;
        default: break;
      }

      return priority;
    }

    #endregion
  }
}
