using System;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using QUASADEX.StereoTypes.Abstract;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines the base class for signed trust statements.
    /// </summary>
    public abstract class IntentTrustStatement : TrustStatement
    {
        public abstract int Priority 
        {
            get;
        }

        /// <summary>
        /// Returns the stereotype for this strong trust statement.
        /// </summary>
        public StereoType Intent { get; }

        /// <summary>
        /// Returns the subject of this strong trust statement.
        /// </summary>
        public object Subject { get; set; }

        /// <summary>
        /// Gets the result of the trust resolution for this statement.
        /// </summary>
        public ResolutionStatement Resolution { get; }

        /// <summary>
        /// Returns the resolved state for this strong statement.
        /// </summary>
        public override ObjectState State
        {
            get
            {
                // Only accept and reject are promoted to strong states; confirm and indifferent
                // resolutions give unspecified.
                return this.Resolution is AcceptStatement
                        ? ObjectState.strongly_accepted
                        : this.Resolution is RejectStatement ? ObjectState.strongly_rejected : ObjectState.unspecified;
            }
        }

        /// <summary>
        /// Evidence goes to the base constructor, so the evidence warning and scope conversion run
        /// before intent, subject and resolution are assigned.
        /// </summary>
        protected IntentTrustStatement(StereoType intent, object subject, ResolutionStatement resolution = null, object evidence = null)
            : base(evidence)
        {
            this.Intent = intent;
            this.Subject = this.ValidateSubject(subject);
            // Without an explicit resolution the statement accepts by default, with itself as the
            // origin.
            this.Resolution = resolution ?? new AcceptStatement(this);
        }

        /// <summary>
        /// Overridden to print the strong statement.
        /// </summary>
        public override string ToString()
        {
            return base.ToString() + "(" + this.Intent + ", " + this.Subject + ")";
        }

        /// <summary>
        /// Null is allowed; any other subject must be one of the listed identity kinds or
        /// construction fails.
        /// </summary>
        private object ValidateSubject(object subject)
        {
            if (subject == null)
            {
                return null;
            }
            else if (subject is IPrincipalHandle || subject is Subject || subject is KeyIdentifier || subject is QualifiedNameIdentifier || subject is IIdentityReference)
            {
                return subject;
            }
            throw new ArgumentException($"E2391-01: trust intent subject [{subject}] was not accepted.");
        }
    }
}
