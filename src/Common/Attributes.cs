using System;

namespace Common
{
    /// <summary>
    /// IncludeType attribute - adds additional types to serialization.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class IncludeTypeAttribute : Attribute
    {
        /// <summary>
        /// Array of types to be included.
        /// </summary>
        public Type[] IncludeTypes { get; private set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="types">Types to be included <see cref="Type[]"/>.</param>
        public IncludeTypeAttribute(params Type[] types)
        {
            // The array is kept as passed; a call with no types stores an empty array.
            IncludeTypes = types;
        }
    }

    /// <summary>
    /// Mark a class which requires included types be initialized.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class LiteralReferencesExistAttribute : Attribute
    { }

    /// <summary>
    /// Attribute to tell the code genrator to ignore this item.
    /// </summary>
    [GeneratorIgnore]
    [AttributeUsage(AttributeTargets.All)]
    public class GeneratorIgnoreAttribute : Attribute
    {
        /// <summary>
        /// Ignores referecned file.
        /// </summary>
        public GeneratorIgnoreAttribute()
        {
        }

        /// <summary>
        /// Ignores referenced file.
        /// </summary>
        /// <param name="fileref">File reference.</param>
        public GeneratorIgnoreAttribute(string fileref)
        {
        }
    }
}
