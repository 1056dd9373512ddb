using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// On a type, the syntax identifier it is serialized under (top level); on a field or
    /// property, its element tag, with the identifier Context.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializationSyntaxAttribute : Attribute, Common.ISerializationIdentifierAttribute
    {
        public SyntaxIdentifier ID { get; }

        /// <summary>
        /// Element tag of a member; 0 for a type.
        /// </summary>
        public long Number { get; }

        public bool IsTopLevel => ID != SyntaxIdentifier.Context;

        /// <summary>
        /// Realm of a member-level identifier; the default realm is empty.
        /// </summary>
        public string Realm { get; set; } = string.Empty;

        public bool IsGuid => false;

        public Guid Guid => Guid.Empty;

        public SerializationSyntaxAttribute(SyntaxIdentifier id)
        {
            ID = id;
        }

        public SerializationSyntaxAttribute(long number)
        {
            ID = SyntaxIdentifier.Context;
            Number = number;
        }
    }
}
