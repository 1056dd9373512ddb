/*
 * Holds the cached items for one DNS name, keyed by its labels. Records passed to AddItem are
 * wrapped with an expiry computed from their TTL, and adding any record drops earlier not-found
 * markers for the name. Expire prunes items whose expiry has passed. Name and Path are each built
 * on first use from the key.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Common;
using Communication.Interfaces;
using Communication.Interfaces.DNS;
using Communication.Interfaces.DNS.Records;
using Communication.Interfaces.DNS.Serialization;

namespace Communication.Client.DNS.Cache {
  public class DnsNameEntry
    : IDnsNameEntry
  {
    private readonly string[] _key;
    private readonly List<object> _items;
    private readonly Lazy<string> _name;
    private readonly Lazy<string> _path;
    public const uint MinimumTTL = 1;

    public IEnumerable<object> Items => _items; 
    public string Name => _name.Value;
    public string Path => _path.Value;
    
    public DnsNameEntry( IEnumerable<string> key ) {
      _key = key.ToArray();
      _items = new List<object>();
      _name = new Lazy<string>(() => _key.Reverse().ToSeparatorList("."));
      _path = new Lazy<string>(() => _key.ToSeparatorList("."));
    }

    public override string ToString() => "DnsEntry(" + Path + ")";

    [Conditional("VERBOSE")]
    private void Trace( string message ) { Log.CreateDebug().WithHeader("[{0,-30}] {1}", this, message).Submit(); }

    /// <summary>
    /// Items that are neither records nor not-found markers are logged but still added.
    /// </summary>
    public void AddItem( object argument ) {
      if (argument is DnsRecord record) {
        argument = CreateWrapper(record);
        /* record replaces/overrides & erases a [name-not-found] */
        _items.RemoveAll(e => e is DnsNotFoundItem);
      }
      else if (!(argument is DnsNotFoundItem))
        Log.Restraint("R3502-02: DNS item [" + argument + "] was unexpected.");
      _items.Add(argument);
    }

    public void Expire() {
      // The index advances only when nothing is removed, because RemoveAt shifts the next item
      // into slot i.
      for (var i = 0; i < _items.Count;) {
        if (_items[i] is DnsItem item && item.IsExpired) {
          _items.RemoveAt(i);
        }
        else
          i++;
      }
    }

    private DnsRecordItem CreateWrapper( DnsRecord record ) {
      // A TTL of 0 is raised to MinimumTTL, so the record stays cached for at least one second.
      var secondsToLive = Math.Max(record.TTL, MinimumTTL);
      DateTime expires = DateTime.UtcNow.AddSeconds(secondsToLive);
      return new DnsRecordItem(expires, record);
    }
  }

  internal class DnsNotFoundItem
     : DnsItem
  {
    /// <summary>
    /// Set once when the marker is created, so the marker expires 20 seconds after creation.
    /// </summary>
    public override DateTime Expires { get; } = DateTime.UtcNow.AddSeconds(DefaultLifeTime);
    public override bool IsExpired => Expires < DateTime.UtcNow;
    public const double DefaultLifeTime = 20;

  }

  internal class DnsRecordItem
    : DnsItem
  {
    public override DateTime Expires { get; }
    public DnsRecord Record { get; }

    public override bool IsExpired => Expires < DateTime.UtcNow;

    public DnsRecordItem( DateTime expires, DnsRecord record ) {
      Expires = expires;
      Record = record;
    }
    public override string ToString() {
      return GetType().Name + "(" + Record + ")";
    }
  }
}
