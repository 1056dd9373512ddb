namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Diagnostics.Contracts;
  using System.Linq;
  using System.Threading;

  using Common;

  using Communication.Client.DNS.Cache;
  using Communication.Interfaces;
  using Communication.Interfaces.DNS;

  /// <summary>Provides a basic DNS cache.</summary>
  /// <remarks>Implements a tree of domain names, reverse order components.</remarks>
  public class DnsCache
  {
    public DnsCache()
    {
    }

    /// <summary>Gets a dump of all data in the cache.</summary>
    public IEnumerable<IDnsNameEntry> Entries
    {
      get
      {
        // The list is copied inside the lock so callers can enumerate it while other threads add
        // entries.
        lock (_entries)
        {
          return _entries.All(null).ToList();
        }
      }
    }

    /// <summary>Cache a value under a given name.</summary>
    public void AddEntry(string name, object item) => AddEntry(ConvertToRName(name), item);

    /// <summary>Cache a DNS resource record under a given domain name.</summary>
    public void AddEntry(IEnumerable<string> rname, object item)
    {
      lock (_entries)
      {
        GetEntrySync(rname).AddItem(item);
      }
    }

    /// <summary>Resolve a domain name from the cache.</summary>
    /// <param name="name">Domain name to look up.</param>
    /// <returns>The cached items found.</returns>
    public IEnumerable<object> LookupEntry(string name) => LookupEntry(ConvertToRName(name));

    /// <summary>Resolve a label sequence from the cache.</summary>
    /// <param name="rname">Reverse-ordered domain labels.</param>
    public IEnumerable<object> LookupEntry(IEnumerable<string> rname)
    {
      lock (_entries)
      {
        // ToArray materialises the result before the lock is released.
        return GetEntrySync(rname).Items.Select(ConvertItem).ToArray();
      }
    }

    #region internal

    private readonly Tree<DnsNameEntry> _entries = new Tree<DnsNameEntry>();

    /// <summary>
    /// Caller must hold the lock on _entries; a missing node is created, so lookups of unknown
    /// names add empty entries to the tree.
    /// </summary>
    private DnsNameEntry GetEntrySync(IEnumerable<string> key)
    {
      System.Diagnostics.Contracts.Contract.Assert(Monitor.IsEntered(_entries));

      DnsNameEntry entry = _entries.Get(key);
      if (entry == null)
      {
        entry = new DnsNameEntry(key);
        _entries.Set(key, entry);
      }

      // Expiry runs on every access, so items read or added afterwards are the ones still current.
      entry.Expire();

      return entry;
    }

    /// <summary>
    /// Labels are reversed so the tree is rooted at the top-level label, e.g. "mail.example.com"
    /// becomes com, example, mail; empty labels from a trailing dot are dropped.
    /// </summary>
    private IEnumerable<string> ConvertToRName(string name) => name.Split(new char[] { '.' }, StringSplitOptions.RemoveEmptyEntries).Reverse();

    /// <summary>
    /// Record items are unwrapped to their DNS record; any other cached object is returned
    /// unchanged.
    /// </summary>
    private object ConvertItem(object argument)
    {
      DnsRecordItem item = argument as DnsRecordItem;
      if (item != null)
      {
        return item.Record;
      }

      return argument;
    }

    #endregion
  }
}
