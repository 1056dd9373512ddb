namespace QUASADEX.Language.Abstract
{
    /// <summary>
    /// The syntax of an argument list.
    /// </summary>
    public interface IArgumentListSyntax
    {
    }
}
