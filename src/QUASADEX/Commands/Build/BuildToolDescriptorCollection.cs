using Common;
using System.Collections.Generic;

namespace QUASADEX.Commands.Build
{
    /// <summary>
    /// Searializable list of build tools
    /// </summary>
    public class BuildToolDescriptorCollection : RecordSource<BuildToolDescriptorHeader>
    {
        /// <summary>
        /// Specifies the items
        /// </summary>
        public List<BuildToolDescriptor> Items = new List<BuildToolDescriptor>();

        /// <summary>
        /// Returns the items
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<object> GetRecords()
        {
            // The items are typed as BuildToolDescriptor, which derives from
            // BuildToolDescriptorHeader, so every record is also a valid header record.
            return Items;
        }
    }
}
