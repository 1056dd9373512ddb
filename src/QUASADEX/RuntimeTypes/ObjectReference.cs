/*
 * Serializable reference to an object, made of a runtime type, a text value, an owner identifier
 * and a numeric handle. Each field carries a SerializationSyntax position from 1 to 4, and the
 * class carries the ObjectReference class identifier. The constructors fill different subsets of
 * these fields and leave the others at their defaults.
 */
using QUASADEX.Attributes;
using QUASADEX.Commands;
using QUASADEX.Interfaces;
using System;
using System.Linq;
using Common;

namespace QUASADEX.RuntimeTypes
{
    /// <summary>
    /// Represents a decoded serialized object of various type and meaning for the purpose 
    /// of command and configuration variables
    /// </summary>
    [SerializationSyntax ( SyntaxIdentifier.ClassObjectReference )]
    public class ObjectReference
    {
        [SerializationSyntax ( 1 ) ]
        public RuntimeTypeReference             Type;

        [SerializationSyntax ( 2 ) ]
        public string                           TextValue;

        [SerializationSyntax ( 3 ) ]
        public BinaryIdentifier                 Owner;

        // Handle, derived from ServiceIdentifier etc.
        [SerializationSyntax ( 4 ) ]
        public long                             Handle;

        public ObjectReference ()
        {
        }

        public ObjectReference ( Type type, string textvalue )
        {
            TextValue = textvalue;
        }

        public ObjectReference ( long objid )
        {
            Handle = objid;
        }

        public ObjectReference ( BinaryIdentifier owner, long objid )
        {
            Owner = owner;
            Handle = objid;
        }

        /// <summary>
        /// With Handle 42 and no Owner the result is "ObjectReference(42)". With an Owner it is
        /// "ObjectReference(42, " followed by the owner's string and ")".
        /// </summary>
        public override string ToString () =>  $"ObjectReference({Handle}" + (Owner==null ? null : $", {Owner}") + ")";
    }
}
