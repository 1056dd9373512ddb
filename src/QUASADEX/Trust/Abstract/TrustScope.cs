/*
 * Abstract trust scope base whose string form is the runtime type name.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Trust.Abstract
{
    public abstract class TrustScope : ITrustScope
    {
        protected TrustScope()
        {
        }

        public override string ToString () => this.GetType().Name;
    }
}
