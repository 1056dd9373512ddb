namespace QUASADEX
{
    /// <summary>
    /// Defines a semiotic stereotype of an instance.
    /// </summary>
    [QUASADEX.Attributes.HtmlConverter()]
    public abstract class StereoType
    {
        /// <summary>
        /// Default constructor protected to inheritance requirement only.
        /// </summary>
        protected StereoType()
        {
        }
    }
}
