/*
 * Adapter event arguments carrying an event code, plus flags through which handlers report whether
 * they handled and accepted the event; the monitor report type carries only a source.
 */
using Common;
using Cube.Interface.Consensus;
using Cube.Interface.Promotion;
using Cube.Interface.Messages;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Events {
  /// <summary>
  ///   Describes the event arguments describing the adapter events.
  /// </summary>
  public abstract class AdapterEventArgs : EventArgs {
    /// <summary>
    ///   Describes the event code.
    /// </summary>
    public AdapterEventCode Code { get; protected set; }
  }

  public class AdapterPromotionEventArgs : AdapterEventArgs {
    public PromoteRequest Request { get; }

    public IEnumerable<PromotionServiceDescriptor> Services { get; set; }

    public bool Handled { get; set; }
    public bool Accepted { get; set; }

    public AdapterPromotionEventArgs(PromoteRequest request)
    {
      // The code is fixed to ValidatePromote; Request is read-only, while Services, Handled and
      // Accepted are left for the handler.
      Code    = AdapterEventCode.ValidatePromote;
      Request = request;
    }
  }

  /// <summary>
  /// Never assigns Code, so it stays at the enum default.
  /// </summary>
  public class AdapterTransvalidateEventArgs : AdapterEventArgs
  {
    public object EndPoint;
    public bool  Accepted;
    public bool  Handled;
  }

  /// <summary>
  /// Does not derive from EventArgs or AdapterEventArgs.
  /// </summary>
  public class MonitorReportEventArgs
  {
    public object Source;
  }
}
