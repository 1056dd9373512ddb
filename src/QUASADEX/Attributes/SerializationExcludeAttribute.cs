using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Keeps a tagged member out of the serialization descriptor of its type.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SerializationExcludeAttribute : Attribute
    {
    }
}
