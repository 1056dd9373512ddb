/*
 * Exception with message and optional inner exception, deriving directly from Exception.
 */
using Cube.Interface;
using System;

namespace Cube.Exceptions
{
  public class CubeRestMethodException : Exception {
    public CubeRestMethodException(string message, Exception inner = null) : base(message, inner) {
    }
  }
}
