/*
 * Bundles an action with dynamic argument and storage values for scheduling.
 */
using System;

namespace QUASADEX.Interfaces.Storage
{
  public class StreamIOSchedulingParameters
  {
    public dynamic Argument;
    public dynamic Storage;
    public Action Action;
  }
}
