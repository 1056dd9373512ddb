/*
 * Parser exception built from a message only; it has no serializable attribute.
 */
namespace Common.ParserFramework.Exceptions
{
    public class ParameterCoercionException : ParserException
    {
        public ParameterCoercionException(string message)
            : base(message)
        { }
    }
}
