namespace DORLERIA.Diagnostics
{
  using System.Threading;

  /// <summary>
  /// Provides factory methods for object ID allocation.
  /// </summary>
  public class ObjectIDFactory
  {
    private static int _seed = 0;

    /// <summary>
    /// Returns a new object ID.
    /// </summary>
    public static int Allocate()
    {
      // Process-wide IDs that start at 1 and are safe across threads.
      return Interlocked.Increment(ref _seed);
    }
  }
}
