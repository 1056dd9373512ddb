/*
 * Declares the type-set listing and serializer commands, both filled by their grammars. Listing
 * takes a name as a string, or stores long 0 for ALL. The serializer takes a runtime type
 * reference plus any number of FORMAT labels, each appended by AddFormat.
 */
using System.Collections.Generic;
using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using QUASADEX.Language.Commands;
using QUASADEX.Language.Syntax;

using Common;

namespace QUASADEX.Commands.Install
{
    [SyntaxSpecification
    (@"
        [
            general-string . Identifier = MakeString($) .
        |
            ALL . Identifier = MakeLong(0) .
        ]
    ")]
    public class TypeSetListCommand : TypeSetCommand, ICommandWithResult
    {
        public object Identifier;
    }


    [SyntaxSpecification
    (@"
        RuntimeTypeReference . TypeSet = $ .
        {
            FORMAT LabelSyntax . AddFormat($) .
        }
    ")]
    public class TypeSetSerializerCommand : TypeSetCommand, ICommandWithResult
    {
        void AddFormat(object argument)
        {
            this.Formats.Add(argument);
        }

        public object TypeSet;
        public List<object> Formats = new List<object>();
        /// <summary>
        /// Not assigned by the grammar.
        /// </summary>
        public object Existing;
    }
}
