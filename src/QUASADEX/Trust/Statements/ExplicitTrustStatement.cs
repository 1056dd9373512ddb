namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines an explicit trust statement that is not bound to any particular signature intent.
    /// </summary>
    public class ExplicitTrustStatement : IntentTrustStatement
    {
        public override int Priority
        {
            // Priority 100 is above the signed intent's 10.
            get { return 100; }
        }

        public override bool IsEvidenceRequired
        {
            // Evidence is waived here, unlike in SignedIntentStatement.
            get { return false; }
        }
        
        public ExplicitTrustStatement(StereoType intent, object subject = null, ResolutionStatement resolution = null, object evidence = null)
            : base(intent, subject, resolution, evidence)
        {
        }
    }
}
