namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Walks the suffixes of an identifier.
    /// </summary>
    public interface IIdentifierSuffixTraverse
    {
    }
}
