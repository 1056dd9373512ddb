using System;

namespace QUASADEX.Annotations
{
    /// <summary>
    /// Marks a method that never returns null.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.ReturnValue)]
    public class NotNullAttribute : Attribute
    {
    }
}
