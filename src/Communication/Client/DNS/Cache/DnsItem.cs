/*
 * Base cache item with an expiry time; IsExpired is false unless a subclass overrides it.
 */
using System;

namespace Communication.Client.DNS.Cache {
  
  internal abstract class DnsItem {
    public abstract DateTime Expires { get; }
    public virtual bool IsExpired => false;

  }

}
