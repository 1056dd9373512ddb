/*
 * Runtime type reference with no fields of its own, registered under its own serialization syntax
 * identifier with an empty syntax specification.
 */
using QUASADEX.Attributes;
using Common;
using QUASADEX.RuntimeTypes;
using QUASADEX.Interfaces;
using QUASADEX.Commands;

namespace QUASADEX.RuntimeTypes
{
    [SyntaxSpecification ( @"

    " ) ]
    [SerializationSyntax(SyntaxIdentifier.ClassSourceCodeTypeReference)]
    public class SourceCodeTypeReference : RuntimeTypeReference
    {
        public SourceCodeTypeReference()
        {
        }
    }
}
