using System;

namespace Common
{
    /// <summary>
    /// An attribute that identifies a type for serialization: as the top level identifier, by a
    /// guid, or within a named realm.
    /// </summary>
    public interface ISerializationIdentifierAttribute
    {
        bool IsTopLevel { get; }

        bool IsGuid { get; }

        string Realm { get; }

        Guid Guid { get; }
    }
}
