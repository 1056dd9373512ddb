using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// File extension of a content type; of several, the one with the lowest Priority is its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class FileExtensionAttribute : Attribute
    {
        public string Extension { get; }

        public int Priority { get; }

        public FileExtensionAttribute(string extension, int priority = 0)
        {
            Extension = extension;
            Priority = priority;
        }
    }
}
