namespace QUASADEX.Language.Abstract
{
    /// <summary>
    /// A command that evaluates an expression.
    /// </summary>
    public interface IEvaluateCommand
    {
    }
}
