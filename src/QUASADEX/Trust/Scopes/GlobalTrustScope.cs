using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Scopes
{
    /// <summary>
    /// Defines a global trust scope (reserved for global-like certificates).
    /// </summary>
    public sealed class GlobalTrustScope : TrustScope
    {
    }
}
