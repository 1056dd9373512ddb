/*
 * Aggregate exception that bundles several inner exceptions under one message; the parameterless
 * constructor creates an empty aggregate.
 */
using System;
using System.Collections.Generic;

namespace BRIVOTEC.Network.Exceptions
{
  public class NetworkAccessException : AggregateException
  {
    public NetworkAccessException()
    : base() { }

    public NetworkAccessException(string message, IEnumerable<Exception> exceptions)
    : base(message, exceptions) { }
  }
}
