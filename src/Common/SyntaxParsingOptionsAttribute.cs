using System;

namespace Common
{
    /// <summary>
    /// Parsing options of a syntax class: with loadearly its syntax is parsed when the type is
    /// loaded rather than on first use.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class SyntaxParsingOptionsAttribute : Attribute
    {
        public bool LoadEarly { get; }

        public SyntaxParsingOptionsAttribute(bool loadearly)
        {
            LoadEarly = loadearly;
        }
    }
}
