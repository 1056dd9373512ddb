using System;
using System.Collections.Generic;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a reject trust resolution statement. Some algorithms support
    /// errors that are to be logged with a rejected identity.
    /// </summary>
    public sealed class RejectStatement : ResolutionStatement
    {
        /// <summary>
        /// Created in the constructor and never replaced, so Errors is never null.
        /// </summary>
        private readonly List<Exception> _errors;

        /// <summary>
        /// Returns the list of validation errors. The errors are expected to be log errors.
        /// </summary>
        public override IEnumerable<Exception> Errors
        {
            get { return this._errors; }
        }

        /// <summary>
        /// Returns the ObjectState.rejected that describes this reject trust statement.
        /// </summary>
        public override ObjectState State
        {
            get { return ObjectState.rejected; }
        }

        /// <summary>
        /// The priority of the reject is the top priority. Any statement of a lower priority
        /// will be replaced by this reject statement.
        /// </summary>
        protected override int Priority
        {
            // The highest priority among resolutions, so any combination containing a reject
            // resolves to a reject.
            get { return 4; }
        }

        /// <summary>
        /// Creates a reject statement with an optional object originator and 
        /// a list of reject errors.
        /// </summary>
        public RejectStatement(object origin = null)
            : base(origin)
        {
            this._errors = new List<Exception>();
        }

        /// <summary>
        /// Adds an error to this reject statement.
        /// </summary>
        public RejectStatement WithError(Exception error)
        {
            // A null error is stored as it stands; the same instance is returned so calls can be
            // chained.
            this._errors.Add(error);
            return this;
        }
    }
}
