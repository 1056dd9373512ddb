namespace QUASADEX.Language.Abstract
{
    /// <summary>
    /// A command that checks an expected result.
    /// </summary>
    public interface IExpectCommand
    {
    }
}
