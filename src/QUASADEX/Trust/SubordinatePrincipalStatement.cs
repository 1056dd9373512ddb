/*
 * Names the authority a principal is subordinate to, passing the reference on as evidence and
 * keeping it as AuthorityReference.
 */
namespace QUASADEX.Trust
{
    using QUASADEX.Interfaces;

    public class SubordinatePrincipalStatement : TrustStatement
    {
        public IIdentityReference AuthorityReference { get; private set; }

        public SubordinatePrincipalStatement(IIdentityReference authority) : base(authority)
        {
            this.AuthorityReference = authority;
        }
    }
}
