using System;

namespace QUASADEX.Attributes
{
    /// <summary>
    /// Marks a stereotype whose presence coerces the trust of what it describes.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class TrustCoercionAttribute : Attribute
    {
    }
}
