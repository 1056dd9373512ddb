/*
 * Marks a change of trust context; unlike the default, it carries no evidence and needs none.
 */
namespace QUASADEX.Trust.Statements
{
    public class ContextChangedStatement : TrustStatement
    {
        public override bool IsEvidenceRequired
        {
            get { return false; }
        }

        public ContextChangedStatement() : base(null)
        {
        }
    }
}
