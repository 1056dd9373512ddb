/*
 * Subclasses AggregateException, so a single throw can carry several inner failures.
 */
#region BRIVOTEC.Common/Exceptions/CubeNetManifestNotFoundException.cs
namespace BRIVOTEC.Exceptions
{
    using System;
    using System.Collections.Generic;

    public class ManifestNotFoundException : AggregateException
    {
        public ManifestNotFoundException() { }

        /// <summary>
        /// Passes the message and the inner failures to AggregateException.
        /// </summary>
        public ManifestNotFoundException(string message, IEnumerable<Exception> innerExceptions) : base(message, innerExceptions)
        {
        }
    }
}
#endregion
