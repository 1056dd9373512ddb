using System;
using System.Collections.Generic;
using System.Linq;

namespace Cube.Exceptions
{
    /// <summary>
    /// Provides the base type for errors conforming with the overall consensus
    /// and network operational constraints.
    /// </summary>
    public class OperationException : AggregateException
    {
        public OperationException(string message) : base(message)
        {
        }

        /// <summary>
        /// errors is enumerated once; a null sequence throws before the base call.
        /// </summary>
        public OperationException(string message, IEnumerable<Exception> errors) : base(message, errors.ToArray())
        {}
    }   
}
