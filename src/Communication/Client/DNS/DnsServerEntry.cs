/*
 * Holds one DNS server endpoint with its priority, the distinct origins that registered it and a
 * quality monitor. The owning selector ranks entries by that monitor's availability.
 */
namespace Communication.Client.DNS
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Net;

  using Common.Collections;

  internal class DnsServerEntry : IDnsServerEntry
  {
    public DnsServerEntry(DnsServerSelector parent, IPEndPoint ip, int priority)
    {
      EndPoint = ip;
      Priority = priority;

      QualityMonitor = new Common.ServiceQualityMonitor();

      Parent = parent;
    }

    public double Availability => QualityMonitor.Availability;

    public IPEndPoint EndPoint { get; }

    public IEnumerable<Exception> Errors => QualityMonitor.Errors;

    public bool IsAvailable => QualityMonitor.IsAvailable;

    public IEnumerable<object> Origins => _origins.ToList();

    public int Priority { get; internal set; }

    protected DnsServerSelector Parent { get; }

    protected Common.ServiceQualityMonitor QualityMonitor { get; }

    private readonly HashSet<object> _origins = new HashSet<object>();

    /// <summary>
    /// Null is ignored and a repeated origin returns false, so the selector counts only new origins
    /// as a change.
    /// </summary>
    public bool AddOrigin(object argument)
    {
      if (argument != null)
      {
        return _origins.Add(argument);
      }

      return false;
    }

    public bool Report(Exception error)
    {
      // When the monitor's Report returns true, the owning selector is asked to invalidate. This
      // method returns true either way.
      if (QualityMonitor.Report(error))
      {
        Parent.InvalidateEntry(this);
      }
      return true;
    }
  }
}
