/*
 * AggregateException subtype grouping several exceptions under one message. MIErrorConverter
 * expands its inner list.
 */
using System;
using System.Collections.Generic;

namespace MIF.Exceptions
{
    public class MIRemoteException : AggregateException
    {
        public MIRemoteException(string message, IEnumerable<Exception> inner) : base(message, inner) { }
    }
}
