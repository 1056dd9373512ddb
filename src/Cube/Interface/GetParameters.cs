using Common;
using Cube.Interface.Parameters;
using Serialization.NBCompact;

namespace Cube.Interface
{
    /// <summary>
    /// Maps binding arguments of GET method.
    /// </summary>
    public class GetParameters
    {
        /// <summary>
        /// Gets or sets range specifications.
        /// </summary>
        public RangeCollection Ranges;
    }
}
