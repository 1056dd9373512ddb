/*
 * Keeps DNS server entries keyed by endpoint text and ranks the available ones to choose the
 * active server. Every map access runs under a lock on the map.
 */
namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;
  using System.Net.Sockets;

  using Common;
  using Communication;
  using Communication.Diagnostics;

  internal class DnsServerSelector
  {
    public DnsServerSelector()
    {
      _map = new Dictionary<string, DnsServerEntry>();
      _list = new List<DnsServerEntry>();

      ResetActiveEntry();
    }

    public DnsServerEntry ActiveEntry => GetActiveEntry();

    public IPEndPoint ActiveEndPoint => ActiveEntry?.EndPoint;

    public IEnumerable<DnsServerEntry> Entries => GetEntries();

    public bool HasActive => ActiveEntry != null;

    private void ResetActiveEntry() => _activentry = new Lazy<DnsServerEntry>(GetActiveEntry);

    public bool AddEntry(IPEndPoint ep, int priority, object origin)
    {
      string k = ep.ToString();
      DnsServerEntry entry;
      bool changed = false;

      lock (_map)
      {
        if (_map.TryGetValue(k, out entry) == false)
        {
          entry = new DnsServerEntry(this, ep, priority);
          changed = true;
          _map.Add(k, entry);
        }
        else
        {
          // An existing entry only ever lowers its priority. The method returns true for a new
          // entry, a lowered priority or a new origin.
          if (priority < entry.Priority)
          {
            entry.Priority = priority;
            changed = true;
          }
        }

        changed |= entry.AddOrigin(origin);
      }

      return changed;
    }

    public void InvalidateEntry(DnsServerEntry entry)
    {
      lock (_map)
      {
        // The cached entry is rebuilt only when it was already computed and holds a different
        // entry.
        if (_activentry.IsValueCreated && _activentry.Value != entry)
        {
          ResetActiveEntry();
        }
      }
    }

    #region internal

    private readonly Dictionary<string, DnsServerEntry> _map;
    private Lazy<DnsServerEntry> _activentry;
    private readonly List<DnsServerEntry> _list;

    private DnsServerEntry GetActiveEntry()
    {
      lock (_map)
      {
        // The lowest score wins. Priority 1 at availability 0.5 scores 1.5 and beats priority 2 at
        // availability 1, which scores 2.0. With no available entry the result is null.
        return _map.Values.Where(e => e.IsAvailable)
              .OrderBy(e => 0d + e.Priority + (1d - e.Availability))
              .FirstOrDefault();
      }
    }

    private IEnumerable<DnsServerEntry> GetEntries()
    {
      lock (_map)
      {
        return _map.Values.OrderBy(e => e.Priority).ToList();
      }
    }

    #endregion
  }
}
