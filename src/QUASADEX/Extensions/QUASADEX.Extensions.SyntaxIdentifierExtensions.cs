/*
 * Reports whether a syntax identifier stands for one of eight fixed-size kinds: byte, boolean, and
 * signed or unsigned short, int and long. Every other identifier returns false.
 */
using QUASADEX.Attributes;
using Common;
using System;

namespace QUASADEX.Extensions
{
    [GeneratorIgnore]
    public static class SyntaxIdentifierExtensions
    {
        public static bool IsValueType(this SyntaxIdentifier id)
        {
            switch (id)
            {
                case SyntaxIdentifier.Byte:
                case SyntaxIdentifier.Boolean:
                case SyntaxIdentifier.UnsignedShort:
                case SyntaxIdentifier.SignedShort:
                case SyntaxIdentifier.UnsignedInt:
                case SyntaxIdentifier.SignedInt:
                case SyntaxIdentifier.UnsignedLong:
                case SyntaxIdentifier.SignedLong:
                    return true;
            }
            return false;
        }
    }
}
