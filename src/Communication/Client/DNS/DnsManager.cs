namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;

  using Common;

  using Communication;
  using Communication.Diagnostics;
  using Communication.Interfaces;

  /// <summary>Used to obtain a preferred method to resolve host names and other DNS resource records.</summary>
  /// <remarks>Maintains a database of available DNS servers on the system and keeps a ranking.</remarks>
  [IncludeType(typeof(DnsResolverExtensions))]
  public static class DnsManager
  {
    /// <summary>
    /// Standard DNS port, used when an endpoint is added with port 0.
    /// </summary>
    public const int DefaultPort = 53;

    /// <summary>Gets the currently selected default resolver for host and domain name lookups.</summary>
    public static IDnsResolver DefaultResolver => _dnsresolver.Value;

    /// <summary>Gets the currently active DNS entry.</summary>
    public static IDnsServerEntry ActiveEntry => Selector.ActiveEntry;

    /// <summary>Forces the use of the default DNS resolver. This is mostly useful for debugging.</summary>
    public static bool ForcePlatformResolver { get => _forcedefault; set => SetForceDefault(value); }

    private static DnsServerSelector Selector { get; }

    /// <summary>Gets the set of server endpoints that are known to the DNS manager.</summary>
    public static IEnumerable<IPEndPoint> ServerEndPoints => Selector.Entries.Select(e => e.EndPoint);

    /// <summary>Gets the given information for all managed endpoints.</summary>
    public static IEnumerable<IDnsServerEntry> ServerEntries => Selector.Entries;

    /// <summary>Gets a value indicating whether the default resolver is being used.</summary>
    public static bool UseDefaultResolver => _forcedefault || !Selector.HasActive;

    /// <summary>Gets a value indicating whether not the standalone resolver is being used. False, if the default resolver is used instead.</summary>
    public static bool UseStandaloneResolver => !UseDefaultResolver;

    /// <summary>
    /// The lock object and selector must exist before SetupResolver runs, as it locks and the
    /// factory reads the selector.
    /// </summary>
    static DnsManager()
    {
      _syncroot = new object();
      _syncroot = new object();
      Selector = new DnsServerSelector();
      SetupResolver();
    }

    #region internal

    private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(DnsManagerTraceFlag));
    private static void Trace(string message) { if (Verbose) Log.CreateDebug().WithHeader(message).Submit(); }

    private static void SetupResolver()
    {
      lock (_syncroot)
      {
        // A new lazy resolver is installed only if none exists or the current one has been
        // created, so a pending unused one is reused.
        if (_dnsresolver?.IsValueCreated ?? true)
        {
          _dnsresolver = new Lazy<IDnsResolver>(CreateDefaultResolver);
        }
      }
    }

    /// <summary>
    /// Adding a new endpoint, lower priority or new origin rebuilds the resolver so the next use
    /// reflects the server list.
    /// </summary>
    public static void AddServerAddress(IPEndPoint endpoint, int priority, object origin)
    {
      if (endpoint.Port == 0)
      {
        endpoint = new IPEndPoint(endpoint.Address, DefaultPort);
      }

      if (Selector.AddEntry(endpoint, priority, origin))
      {
        Log.Network("M2942-06: added DNS endpoint {0} priority {1}.", endpoint, priority);
        SetupResolver();
      }
    }

    public static bool GetServerAvailability(IPEndPoint ep)
    {
      return true;
    }

    private static object _syncroot;
    private static Lazy<IDnsResolver> _dnsresolver;
    private static bool _forcedefault;

    /// <summary>
    /// A redundant resolver is used only when a server entry is active and the platform resolver is
    /// not forced.
    /// </summary>
    private static IDnsResolver CreateDefaultResolver()
    {
      IDnsResolver factory;

      if (_forcedefault == false && ActiveEntry != null)
      {
        factory = ObjectFactory.CreateInstance<IDnsResolverFactory>().CreateRedundantResolver();
      }
      else
      {
        factory = CreateResolver(null);
      }

      // The chosen resolver is logged at report level each time it is built.
      Log.Create(LogSeverity.Report).WithHeader("M3172-09: using DNS resolver [" + factory + "].").Submit();

      return factory;
    }

    private static IDnsResolver CreateResolver(IDnsServerEntry entry)
    {
      IDnsResolver resolver;
      IPEndPoint endpoint = entry?.EndPoint;

      resolver = ObjectFactory.CreateInstance<IDnsResolverFactory>().CreateResolver();
      // Resolvers without settings keep their own server, and the log then reports "default".
      if (endpoint != null && resolver is IDnsResolverSettings)
      {
        resolver = resolver.WithServerEndPoint(endpoint);
      }
      else
      {
        endpoint = null;
      }

      Log.CreateDebug().WithSeverity(Verbose ? LogSeverity.Warning : LogSeverity.Debug)
              .WithHeader("M2614-33: using DNS resolver [{0}] on {1}.", resolver, endpoint != null ? endpoint.ToString() : "default")
              .Submit();

      return resolver;
    }

    /// <summary>
    /// The resolver is rebuilt only when the value actually changes.
    /// </summary>
    private static void SetForceDefault(bool value)
    {
      lock (_syncroot)
      {
        if (_forcedefault != value)
        {
          _forcedefault = value;
          SetupResolver();
        }
      }
    }

    #endregion
  }
}
