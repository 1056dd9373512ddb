namespace QUASADEX.Trust.Scopes
{
    /// <summary>
    /// Defines an object scope for publication records.
    /// </summary>
    public class ObjectTrustScope : Abstract.TrustScope
    {
        /// <summary>
        /// Carries no data; the type alone marks the object scope.
        /// </summary>
        public ObjectTrustScope()
            : base()
        {
        }
    }
}
