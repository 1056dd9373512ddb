namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// Base of the nodes that stand for a constant value, such as literals and null.
    /// </summary>
    public abstract class ConstantSyntax
    {
    }
}
