/*
 * Runtime type reference given by a type name and an optional assembly name. The syntax
 * specification reads a string into the type name, then optionally the ASSEMBLY keyword and a
 * second string into the assembly name. The private setters are the actions named in that
 * specification. Both fields are serialized at positions 1 and 2.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Exceptions;
using System;
using System.Reflection;

using Common;

namespace QUASADEX.RuntimeTypes
{
    [SyntaxSpecification ( @"
        general-string . SetTypeName($) . 
        [ 
            ASSEMBLY general-string  . SetAssemblyName($) . 
        ] 
    " ) ]
    [SerializationSyntax(SyntaxIdentifier.ClassPartialTypeReference)]
    public class PartialTypeReference : RuntimeTypeReference
    {
        [SerializationSyntax(1)]
        public string TypeName;
        
        [SerializationSyntax(2)]
        public string AssemblyName;

        public PartialTypeReference()
        {
        }

        public PartialTypeReference(Type type)
        {
            TypeName = type.FullName;
            // Stores the simple assembly name only, without version, culture or public key.
            AssemblyName = type.Assembly.GetName().Name;
        }

        public PartialTypeReference(string typename)
        {
            TypeName = typename;
        }

        private void SetTypeName(string name)
        {
            TypeName = name;
        }

        private void SetAssemblyName(string name)
        {
            AssemblyName = name;
        }
    }
}
