namespace QUASADEX.Language.Abstract
{
    /// <summary>
    /// A syntax element that can stand as a factor of an expression.
    /// </summary>
    public interface IExpressionFactor
    {
    }
}
