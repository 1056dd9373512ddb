/*
 * Tracks the connectors that reach one network address and decides whether that address is
 * reachable. Connectors report themselves through ReportConnector: open ones are added and closed
 * ones removed, and each change recomputes the selected connector as the first connected one.
 * StateChanged is raised outside the lock, and only when availability flips. The set is guarded by
 * locking on the set itself, and readers get copied snapshots. QueryPublicationEndpoints merges
 * the distinct physical endpoints of the connected connectors into one adapter record.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Physical.Elements;

namespace BRIVOTEC.Network.Physical.Connections
{
  /// <summary>Monitor service availability related to a specific network-address.</summary>
  internal class ConnectionMonitor
  {
    /// <remarks>Do not access directly, use functional accessor instead.</remarks>
    private readonly HashSet<IConnector> _connectors;

    public NetworkAddress                   Address {get;}            // Used as an identity key.
    /// <summary>
    /// Returns a list copied under the lock, so callers can enumerate it while reports keep
    /// changing the set.
    /// </summary>
    public IEnumerable<IConnector>          Connectors { get { lock (_connectors) { return _connectors.ToList(); } } }

    /// <summary>
    /// Derived only from whether Recompute found a connected connector, so there is no separate
    /// flag to keep in sync.
    /// </summary>
    public bool                             IsAvailable => (SelectedConnector != null);
    public IConnector                       SelectedConnector {get; private set;}

    public event ConnectionAvailabilityEventHandler StateChanged;


    //# METHODS

    public ConnectionMonitor(NetworkAddress address)
    {
      this.Address = address ?? throw new ArgumentNullException("address");
      _connectors = new HashSet<IConnector>();
    }

    protected bool Verbose       { get { return ClassTrace.IsTraceEnabled(typeof(ConnectionMonitorTraceFlag)); } }
    protected bool ShowStateChange { get { return false; } }

    public override string ToString() => GetType().Name + "(" + this.Address + ")";


    protected void Trace(               string  message)                        => this.Trace(this.Verbose, message);
    protected void Trace(bool condition, string message)     { if (condition) { Log.Create(Common.LogSeverity.Verbose).WithHeader("[{0,-30}] {1}", this, message).Submit(); } }

    /// <summary>Receive notification from a connector indicating availability status. Expect this to be called on the engine worker-thread.</summary>
    public void ReportConnector(IConnector connector)
    {
      // attemptselect marks that a reselection is due; reselectstate records whether availability
      // flipped and so whether to raise the event.
      var attemptselect = false;
      var reselectstate = false;

      DebugVerifier.Assert(connector.RemoteAddress == this.Address);

      lock (_connectors)
      {
        // An open connector is added or kept and always triggers a reselection, because its
        // connected state may have changed even if it was already known. A closed connector
        // triggers one only if it was in the set, so an unknown closed connector is ignored.
        if      (!connector.IsClosed) { if (_connectors.Add(connector)) { Trace("M4046-09: connector [" + connector + "] added.");  } else { Trace("M4046-11: connector [" + connector + "] exists."); } attemptselect = true; }
        else if (_connectors.Remove(connector)) { Trace("M4046-10: connector [" + connector + "] removed."); attemptselect = true; }

        // Connectors re-enters the same lock inside Recompute, which a C# lock allows on the same
        // thread.
        if (attemptselect) { reselectstate = this.Recompute(); }
      }

      // Raised after the lock is released; the args read Address and IsAvailable as they are at
      // this moment.
      if (reselectstate) { this.StateChanged?.Invoke(this, new ConnectionAvailabilityEventArgs(this)); }
    }

    /// <summary>
    /// Iterator: nothing runs until enumeration, and it yields either one record or nothing.
    /// </summary>
    public IEnumerable<AdapterData> QueryPublicationEndpoints()
    {
      AdapterData result = null;
      lock (_connectors)
      {
        // Only connected connectors count, and one without RemoteAdapterData contributes an empty
        // list.
        IEnumerable<string> endpoints = this.Connectors.Where(c => c.IsConnected).SelectMany(c => c.RemoteAdapterData?.PhysicalEndpoints ?? new List<string>()).ToList();
        if (endpoints.Any())
        {
          result = new AdapterData();
          result.AdapterAddress = Address;
          // The HashSet drops duplicates; e.g. endpoint lists [a, b] and [b] give a and b, in no
          // guaranteed order.
          result.PhysicalEndpoints = new List<string>(new HashSet<string>(endpoints));
        }
      }
      if (result != null) { yield return result; }
    }

    private bool Recompute()
    {
      var prev = (this.SelectedConnector != null);
      // The first connected connector in the snapshot wins; HashSet order is unspecified, so which
      // one is chosen among several is arbitrary.
      this.SelectedConnector = Connectors.Where(c => c.IsConnected).FirstOrDefault();
      if (this.SelectedConnector == null) { Trace("W4035-01: connector unavailable."); } else { Trace("W4035-01: connector [" + this.SelectedConnector + "] selected."); }
      // True only when availability changes; a switch from one connected connector to another
      // returns false and raises no event.
      return (prev != this.IsAvailable);
    }
  }
}
