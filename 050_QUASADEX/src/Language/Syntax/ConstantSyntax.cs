namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// Base of the syntax elements that stand for a constant value.
    /// </summary>
    public abstract class ConstantSyntax
    {
    }
}
