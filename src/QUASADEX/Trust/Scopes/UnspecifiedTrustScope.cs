using QUASADEX.Trust.Abstract;

namespace QUASADEX.Trust.Scopes
{
    /// <summary>
    /// Defines an unspecified trust scope that is applied to parent context(s). Unspecified signatures
    /// must fall back to global trust context where available. If global context is not available then the
    /// certificate will be rejected.
    /// </summary>
    public sealed class UnspecifiedTrustScope : TrustScope
    {
    }
}
