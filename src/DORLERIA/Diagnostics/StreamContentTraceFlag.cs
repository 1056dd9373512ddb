namespace DORLERIA.Diagnostics
{
  using Common;

  /// <summary>
  /// Base class of trace flags that are specific to stream content
  /// component implementations.
  /// </summary>
  public abstract class StreamContentTraceFlag
  {
    /// <summary>
    /// Protected, so only derived flag types can be created.
    /// </summary>
    protected StreamContentTraceFlag()
    {
    }
  }

  /// <summary>
  /// Set to log stream content events.
  /// </summary>
  public class StreamContentEventsTraceFlag : StreamContentTraceFlag
  {
  }
}
