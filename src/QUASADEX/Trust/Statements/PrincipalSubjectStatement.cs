using Security;

namespace QUASADEX.Trust.Statements
{
    /// <summary>
    /// Defines a subject statement where an ISecurityPrinciple is acting as the primary observer of an SDR subject.
    /// </summary>
    /// <remarks>
    /// PSS(Principal)
    /// </remarks>
    public class PrincipalSubjectStatement : TrustStatement
    {
        /// <summary>
        /// Returns the signing principal.
        /// </summary>
        public ISecurityPrincipal Principal { get; }

        /// <summary>
        /// Evidence is waived, and the printout uses the PSS form.
        /// </summary>
        public override bool IsEvidenceRequired => false;

        /// <summary>
        /// Creates an instance of a principal subject statement.
        /// </summary>
        public PrincipalSubjectStatement(ISecurityPrincipal p)
            : base(null)
        {
            this.Principal = p;
        }

        /// <summary>
        /// Matches the PSS(Principal) form named in the remarks.
        /// </summary>
        public override string ToString() => "PSS(" + this.Principal + ")";
    }
}
