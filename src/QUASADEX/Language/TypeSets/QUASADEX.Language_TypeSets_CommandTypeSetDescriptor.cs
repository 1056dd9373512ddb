/*
 * Serializable entry for one command type: a number, a Guid and its names, written in ordinal
 * order 1 to 3. Names starts as an empty list.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Attributes;
using QUASADEX.Commands;

namespace QUASADEX.Language.TypeSets
{
    [SerializationSyntax(SyntaxIdentifier.CommandTypeDescriptor)]
    public class CommandTypeDescriptor
    {
        [SerializationSyntax(1)]
        public Int32 Number;

        [SerializationSyntax(2)]
        public Guid Guid;

        [SerializationSyntax(3)]
        public List<String> Names = new List<String>();
    }
}
