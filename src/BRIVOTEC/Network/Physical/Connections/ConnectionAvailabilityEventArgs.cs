/*
 * Event data that copies a monitor's address and availability when it is constructed, so later
 * changes to the monitor don't alter it.
 */
using System;

namespace BRIVOTEC.Network.Physical.Connections
{
  /// <summary>Connection monitor availability event.</summary>
  internal class ConnectionAvailabilityEventArgs : EventArgs
  {
    public NetworkAddress Address { get; }
    public bool IsAvailable { get; }

    public ConnectionAvailabilityEventArgs(ConnectionMonitor monitor)
    {
      this.Address = monitor.Address;
      this.IsAvailable = monitor.IsAvailable;
    }


  }
}
