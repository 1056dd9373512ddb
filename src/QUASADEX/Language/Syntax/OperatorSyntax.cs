namespace QUASADEX.Language.Syntax
{
    using Common;


    /// <summary>
    /// This represents the syntax of an operator invocation.
    /// </summary>
    public abstract class OperatorSyntax :InvocationSyntax
    {
    }

    /// <summary>
    /// Adds no members; the class type alone tells a unary invocation from a binary one.
    /// </summary>
    public class UnaryOperatorSyntax : OperatorSyntax
    {
    }

    public class BinaryOperatorSyntax : OperatorSyntax
    {
    }
}
