/*
 * Message-only exception; unlike several sibling exceptions, it accepts no inner exception.
 */
using System;

namespace Cube.Exceptions
{
  public class CubeNetworkMonitoringException : Exception {
    public CubeNetworkMonitoringException(string message) : base(message) { }
  }
}
