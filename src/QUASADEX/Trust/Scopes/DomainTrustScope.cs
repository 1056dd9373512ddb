/*
 * Defines a trust scope tied to a named domain; the name is kept as given, including null, and
 * appears in ToString.
 */
using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Scopes
{
    public class DomainTrustScope : TrustScope
    {
        public string DomainName { get; }

        public DomainTrustScope(string name)
            : base()
        {
            this.DomainName = name;
        }

        public override string ToString() => GetType().Name + "(" + this.DomainName + ")";
    }
}
