namespace QUASADEX.Language.Syntax
{
    /// <summary>
    /// This represents an invocation of an operator or function.
    /// </summary>
    public class InvocationSyntax
    {
        /// <summary>
        /// Holds whatever the parser supplied; ToString prints an empty name when it is null.
        /// </summary>
        public object Identifier;
        public object[] Arguments;

        public override string ToString()
        {
            return GetType().Name + "(" + Identifier?.ToString() + ")";
        }
    }
}
