/*
 * Read-only record of a suffix path: the type that defines it and its suffix info, plus the left
 * class type and right production read from that suffix when the record is built.
 */
using System;

using Common.ParserFramework.Exceptions;
using Common.ParserFramework.Syntax;

namespace Common.ParserFramework.Cache
{
    internal class SuffixPath
    {
        public Type DefinedBy { get; private set; }
        public Type Left { get; private set; }
        public Production Right { get; private set; }
        public ISuffixInfo Suffix { get; private set; }

        public SuffixPath(Type definedby, ISuffixInfo suffix)
        {
            DefinedBy = definedby;
            Suffix = suffix;
            Left = suffix.Definition.ClassType;
            Right = suffix.Right;
        }
    }
}
