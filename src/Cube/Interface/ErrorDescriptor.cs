using Common;
using Serialization.NBCompact;

namespace Cube.Interface
{
    /// <summary>
    /// Describes distributed exception.
    /// </summary>
    public class ErrorDescriptor
    {
        /// <summary>
        /// Gets or sets distributed error code.
        /// </summary>
        public ErrorCode Code;

        /// <summary>
        /// Gets or sets exception type namer.
        /// </summary>
        public string TypeName;

        /// <summary>
        /// Gets or sets exception message.
        /// </summary>
        public string Message;
    }
}
