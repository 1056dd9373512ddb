using System;

namespace Cube.Attributes
{
    /* --------------------------------------------------------------------- */
    ///
    /// DeferredElementAttribute
    ///
    /// <summary>
    /// DeferredElementAttribute attribute marks the associated
    /// member to be evaluated on-demand. This means that the member
    /// will not be serialized or deserialized with the rest of the
    /// object, unless specifically requested.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class DeferredElementAttribute : Attribute
    {
    }

    /* --------------------------------------------------------------------- */
    ///
    /// NotSerializedAttribute
    ///
    /// <summary>
    /// Defines a object for NotSerialized attribute.
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class NotSerializedAttribute : Attribute
    {
    }
}
