using System;

namespace Common
{
    /// <summary>
    /// Marks an enumeration whose numbers are stored or sent, so existing values must never be
    /// changed or reused.
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class PersistedEnumValuesAttribute : Attribute
    {
    }
}
