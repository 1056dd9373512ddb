using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// MIME type of a content type; of several, the one with the lowest Priority is its own.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class MimeTypeAttribute : Attribute
    {
        public string Mime { get; }

        public int Priority { get; }

        public MimeTypeAttribute(string mime, int priority = 0)
        {
            Mime = mime;
            Priority = priority;
        }
    }
}
