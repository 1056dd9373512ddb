using System;

namespace Common
{
    /// <summary>
    /// Gives a trace flag class its tag, e.g. [TraceFlag("p0008-17:database")].
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TraceFlag : Attribute
    {
        public TraceFlag(string tag)
        {
            Tag = tag;
        }

        public string Tag { get; }
    }
}
