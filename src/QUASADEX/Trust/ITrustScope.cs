namespace QUASADEX.Trust
{
    /// <summary>
    /// The scope a trust statement or evidence holds in: an object, a domain or everything.
    /// </summary>
    public interface ITrustScope
    {
    }
}
