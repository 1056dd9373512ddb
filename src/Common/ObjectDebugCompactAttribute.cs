using System;

namespace Common
{
    /// <summary>
    /// Tells <see cref="ObjectDebugFormatter"/> to print a class, field or property by its
    /// ToString() instead of expanding its members.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Field | AttributeTargets.Property, Inherited = true)]
    public class ObjectDebugCompactAttribute : Attribute
    {
    }
}
