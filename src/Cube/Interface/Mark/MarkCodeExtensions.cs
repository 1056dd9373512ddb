/*
 * Classifies mark codes: a weight of 0.5 for master failover and 1.0 for every other code, and a
 * failover test.
 */
using Cube.Interface.Network;

namespace Cube.Interface.Mark
{
  public static class MarkCodeExtensions
  {
    public static double GetActionWeight(this MarkCode code)
    {
      switch (code)
      {
        case MarkCode.MasterFailover:
          return 0.5;
      }

      return 1.0;
    }

    /// <summary>
    /// True for exactly three codes: content failover, service unavailable and master failover.
    /// </summary>
    public static bool IsFailover(this MarkCode code)
    {
      switch (code)
      {
        case MarkCode.ContentFailover:
        case MarkCode.ServiceUnavailable:
        case MarkCode.MasterFailover:
          return true;
      }

      return false; 
    }
  }
}
