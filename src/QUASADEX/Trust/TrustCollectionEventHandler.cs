using QUASADEX.Interfaces;

namespace QUASADEX.Trust
{
    /// <summary>
    /// Handles an event of a trust collection, such as a qualify intercept or a request for
    /// evidence.
    /// </summary>
    public delegate void TrustCollectionEventHandler(object sender, TrustCollectionEventArgs e);
}
