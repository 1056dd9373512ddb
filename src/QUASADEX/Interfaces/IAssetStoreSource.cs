namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A source of asset store data.
    /// </summary>
    public interface IAssetStoreSource
    {
    }
}
