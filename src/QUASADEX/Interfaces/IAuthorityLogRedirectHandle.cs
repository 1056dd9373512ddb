namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An authority log that redirects its entries.
    /// </summary>
    public interface IAuthorityLogRedirectHandle
    {
    }
}
