namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the catalog commands of an execution target.
    /// </summary>
    public interface ICatalogController
    {
    }
}
