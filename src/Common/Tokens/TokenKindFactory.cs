using System;

namespace Common.Tokens
{
    /// <summary>
    /// Converts between token classes and their TokenKind, which shares the class name.
    /// </summary>
    public static class TokenKindFactory
    {
        public static TokenKind GetTokenKind(Type type)
        {
            return (TokenKind)Enum.Parse(typeof(TokenKind), type.Name);
        }

        public static Type GetTokenType(TokenKind kind)
        {
            return typeof(Token).Assembly.GetType(typeof(Token).Namespace + "." + kind, true);
        }
    }
}
