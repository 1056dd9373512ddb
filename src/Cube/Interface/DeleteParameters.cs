namespace Cube.Interface
{
    /// <summary>
    /// Provides relevant invocation parameters.
    /// </summary>
    public class DeleteParameters
    {
        /// <summary>
        /// Gets or sets cube storage extension record.
        /// </summary>
        public RetentionParameters Retention;
    }
}
