/*
 * The grammar reads a key and a version, then entries made of a number followed by names. Each
 * number calls Start, which first flushes the pending entry through End, and the closing brace
 * calls End for the last one. For "{ 1 a b 2 c }", entry 1 gets a and b and is added when 2
 * starts; entry 2 gets c and is added at '}'.
 */
using System;
using System.Collections.Generic;

using Common;

using QUASADEX.Attributes;

namespace QUASADEX.Language.TypeSets
{
    [SyntaxSpecification(                    
@"
        TYPESET general-string . Key = $ . number . Version = $ .
        '{'
             {
                (
                number . Start($) .
                {
                    identifier . AddName($) .
                |
                    dotted-string . AddName($) .
                |
                    quoted-string . AddName($) .
                }
                )
             }
        '}' . End() .
    "
    )]
    [SerializationSyntax(SyntaxIdentifier.CommandTypeSetDescriptor)]
    public class CommandTypeSetDescriptor
    {
        private CommandTypeDescriptor _next = null;

        [SerializationSyntax(1)]
        public String Key;

        [SerializationSyntax(2)]
        public Int32 Version;

        private void Start(Int32 number)
        {
            End();

            _next = new CommandTypeDescriptor();
            _next.Number = number;
        }

        private void AddName(String name)
        {
            // Needs a preceding Start, since _next is null otherwise.
            _next.Names.Add(name);
        }

        private void End()
        {
            if (_next != null)
            {
                Descriptors.Add(_next);
                _next = null;
            }
        }

        [SerializationSyntax(3)]
        public List<CommandTypeDescriptor> Descriptors = new List<CommandTypeDescriptor>();
    }
}
