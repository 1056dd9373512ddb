namespace QUASADEX.Commands.Catalog
{
    /// <summary>
    /// A qualifier of a catalog search: a keyword, a prefix, a digest or a combination of them.
    /// </summary>
    public interface IQualifier
    {
    }
}
