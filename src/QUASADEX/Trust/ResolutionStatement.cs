using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a resolution statement.
    /// </summary>
    public abstract class ResolutionStatement : TrustStatement
    {
        protected abstract int Priority
        {
            get;
        }

        private readonly HashSet<object> _arguments;

        /// <summary>
        /// Returns the list of internal arguments that qualified the outcome.
        /// </summary>
        public IEnumerable<object> Arguments
        {
            get { return this.GetArguments(); }
        }

        /// <summary>
        /// Returns the list of exception errors tracked by this statement. Default is none.
        /// </summary>
        public virtual IEnumerable<Exception> Errors
        {
            get { return Enumerable.Empty<Exception>(); }
        }

        /// <summary>
        /// Snapshot copy of the intent statement describing the object.
        /// This property is set by core internals and should not be set externally.
        /// </summary>
        public StereoType OriginalIntent { get; private set; }

        /// <summary>
        /// Resolution statements do not require the performance 
        /// of a trust evaluation to produce evidence.
        /// </summary>
        public override bool IsEvidenceRequired
        {
            get { return false; }
        }

        /// <summary>
        /// Origin is stored both in the base evidence and here; the base warning is skipped because
        /// IsEvidenceRequired is false.
        /// </summary>
        protected ResolutionStatement(object origin)
            : base(origin)
        {
            this.Origin = origin;
            this._arguments = new HashSet<object>();
        }

        public readonly object Origin;

        /// <summary>
        /// Adds two trust resolution statements.
        /// </summary>
        public static ResolutionStatement operator +(ResolutionStatement l, ResolutionStatement r)
        {
            
            // null + null = new IndifferentStatement()

            if (l == null && r == null)
            {
                return new IndifferentStatement();
            }

            // null + r = r

            if (l == null)
            {
                return r;
            }

            // l + null = l

            if (r == null)
            {
                return l;
            }

            // l + r = {r or l} + arguments for specific symmetric handling

            var combined = (l.Priority < r.Priority) ? r : l;

            // Arguments are a set, so one shared on both sides is kept once.
            return combined.WithMultipleArguments(r.Arguments).WithMultipleArguments(l.Arguments);
        }

        /// <summary>
        /// Prints the statement to the string.
        /// </summary>
        public override string ToString() => $"{base.ToString()}({Origin})";

        /// <summary>
        /// Adds an argument to the trust construction.
        /// </summary>
        public ResolutionStatement WithArgument(object argument)
        {
            this.AddArgument(argument);
            return this;
        }

        /// <summary>
        /// Adds multiple given arguments.
        /// </summary>
        public ResolutionStatement WithMultipleArguments(IEnumerable<object> arguments)
        {
            foreach (var argument in arguments)
                this.AddArgument(argument);

            return this;
        }

        /// <summary>
        /// Sets the original intent for this object.
        /// </summary>
        public ResolutionStatement WithOriginalIntent(StereoType argument)
        {
            this.OriginalIntent = argument;
            return this;
        }

        /// <summary>
        /// Returns the list of arguments for internal evaluations.
        /// </summary>
        private IEnumerable<object> GetArguments()
        {
            // A snapshot array is returned so callers can enumerate without holding the lock while
            // others add.
            lock (this._arguments)
            {
                return this._arguments.ToArray();
            }
        }

        /// <summary>
        /// Adds a single argument to the list.
        /// </summary>
        private void AddArgument(object argument)
        {
            // Null arguments are silently dropped.
            if (argument != null)
            {
                lock (this._arguments)
                {
                    this._arguments.Add(argument);
                }
            }
        }
    }
}
