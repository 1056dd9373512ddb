namespace DORLERIA.Diagnostics
{
  using Common;

  /// <summary>
  /// Base class of trace flags that are specific to the stream key
  /// manager.
  /// </summary>
  public class StreamKeyManagerTraceFlag
  {
  }
}
