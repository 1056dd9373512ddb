namespace DORLERIA.Interfaces
{
  using System;

  /// <summary>
  /// Progress event. Start carries a label; Stop does not.
  /// </summary>
  public class ProgressReportEventArgs : EventArgs
  {
    public ProgressReportCode Code { get; }

    public long OPID { get; }

    public string Label { get; }

    /// <summary>
    /// Private, so instances come only from Start and Stop.
    /// </summary>
    private ProgressReportEventArgs(ProgressReportCode code, long opid, string label = null)
    {
      Code = code;
      OPID = opid;
      Label = label;
    }

    /// <summary>
    /// Initializes an event argument whose event type is Start.
    /// </summary>
    /// <param name="opid">The progress object ID associated with the event.</param>
    /// <param name="label">The label of the current phase.</param>
    /// <returns></returns>
    public static ProgressReportEventArgs Start(long opid, string label)
    {
      return new ProgressReportEventArgs(ProgressReportCode.start, opid, label);
    }

    /// <summary>
    /// Initializes an event argument whose event type is Stop.
    /// </summary>
    /// <param name="opid">The progress object ID associated with the event.</param>
    /// <returns></returns>
    public static ProgressReportEventArgs Stop(long opid)
    {
      // Label stays null on stop events.
      return new ProgressReportEventArgs(ProgressReportCode.end, opid);
    }
  }
}
