using System.Collections.Generic;

namespace DORLERIA.Publications.Data
{
    /// <summary>
    /// Defines the result details of a publication resolver query.
    /// </summary>
    public class PublicationStatusResult
    {
        /// <summary>
        /// The Search(pubid) extension takes only the first record from this list.
        /// </summary>
        public List<PublicationStatusRecord> Records;
    }
}
