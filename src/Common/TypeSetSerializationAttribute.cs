using System;

namespace Common
{
    /// <summary>
    /// On a type set: where the serialization tags of a set's types begin, and the version of the
    /// set's serialization. TypeSetType names a member set; null means the set carrying the
    /// attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TypeSetSerializationAttribute : Attribute
    {
        public Type TypeSetType { get; set; }

        public int TagRangeBegin { get; set; }

        public int VersionMajor { get; set; }

        public int VersionMinor { get; set; }
    }
}
