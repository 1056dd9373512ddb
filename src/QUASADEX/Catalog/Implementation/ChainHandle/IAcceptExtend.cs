namespace QUASADEX.Catalog.Implementation.ChainHandle
{
    /// <summary>
    /// A chain state in which the chain can be extended.
    /// </summary>
    public interface IAcceptExtend
    {
    }
}
