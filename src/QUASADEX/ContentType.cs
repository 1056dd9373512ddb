using QUASADEX.Attributes;

namespace QUASADEX
{
    /// <summary>
    /// Semiotics content where domain semantics are specified.
    /// </summary>
    [HtmlConverter]
    public abstract class ContentType : StereoType
    {
        /// <summary>
        /// Overridden to print the object.
        /// </summary>
        public override string ToString()
        {
            // Prints the runtime type name, so two content types print the same only if they share
            // a class name.
            return this.GetType().Name;
        }

    }
}
