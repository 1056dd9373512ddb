using System;
using System.Collections.Generic;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Trust.Abstract;
using QUASADEX.Trust.Statements;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Converter;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Defines a base model for a trust statement from source referrer(s). Strongly typed evidence is
    /// produced from trust statements.
    /// </summary>
    [HtmlConverter("TrustStatementToHtmlConverter")]
    public abstract class TrustStatement : IJournalizable
    {
        /// <summary>
        /// The timestamp when the statement was created. This time is used
        /// to relate the statement against observed time.
        /// </summary>
        public DateTime EvaluationTime { get; private set; }

        /// <summary>
        /// Creates a trust statement with optional evidence.
        /// </summary>
        protected TrustStatement(object evidence = null)
        {
            // The unique time source gives this statement its own timestamp for ordering against
            // observed time.
            this.EvaluationTime = UniqueTimeSource.GetUniqueTime();

            // The virtual IsEvidenceRequired is read during base construction, so overrides must
            // not depend on fields of the derived class.
            this.Evidence = this.ValidateEvidence(evidence);

            // Evidence that is not an IEvidenceReferrer leaves Source null.
            this.Source = this.Evidence as IEvidenceReferrer;

            // Scope is derived from the evidence by a converter created for each statement; null
            // evidence is still passed to the converter.
            this.Scope = this.ValidateScope();
        }

        public object Evidence { get; }

        /// <summary>
        /// Determines if tbe statement requires evidence. This condition is 
        /// overridded by the StorageUnavailableFreshnessStatement as it does 
        /// not require any evidence.
        /// </summary>
        public virtual bool IsEvidenceRequired => true;

        /// <summary>
        /// Returns the trust scope referenced by this trust statement. Default is derived
        /// by converting the evidence into a scope identifier.
        /// </summary>
        public ITrustScope Scope { get; }

        /// <summary>
        /// Returns the source certificate referenced for objective evidence.
        /// </summary>
        public IEvidenceReferrer Source
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns unspecified state for this trust statement.
        /// </summary>
        public virtual ObjectState State => ObjectState.unspecified;

        public override string ToString() => $"{GetType().Name}";

        /// <summary>
        /// Returns the member elements for this statement. Override for statements of elements.
        /// </summary>
        public virtual IEnumerable<TrustStatement> GetElements()
        {
            yield return this;
        }

        public virtual TrustStatement Combine(TrustStatement other)
        {
            // Combining with null returns this same instance; otherwise a new collection holds
            // both.
            return other == null ? this : new TrustCollectionStatement(new[] { this, other });
        }

        public void WriteTo(IJournalWriter writer)
        {
            // Derived writers run between Start and End, so their output stays nested under this
            // type's name.
            writer.Start(this.GetType().Name);
            this.OnJournalWrite(writer);
            writer.End();
        }

        protected virtual void OnJournalWrite(IJournalWriter writer)
        {
        }

        /// <summary>
        /// Logs a warning if evidence is required, else ignores NULL evidence
        /// on begalf of intentional TRUST that does not demand evidence for 
        /// a particular statement.
        /// </summary>
        private object ValidateEvidence(object evidence)
        {
            if (this.IsEvidenceRequired && evidence == null)
            {
                Log.Warning("W2580-03: trust statement [" + GetType().Name + "] was not given evidence.");
            }
            return evidence;
        }

        private ITrustScope ValidateScope()
        {
            return ObjectFactory.CreateInstance<ITrustStatementConverter>().ConvertToTrustScope(this.Evidence);
        }
    }
}
