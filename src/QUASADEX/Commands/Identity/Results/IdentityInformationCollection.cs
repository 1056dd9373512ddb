using QUASADEX.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Commands.Identity.Results
{
    /// <summary>
    /// Collection of identity information entries
    /// </summary>
    [HtmlConverter("IdentityToHtmlConverter")]
    public class IdentityInformationCollection : RecordSource<IdentityInformationEntryResult>
    {
        /// <summary>
        /// Entries of the collection
        /// </summary>
        public List<IdentityInformationEntryResult> Entries;

        /// <summary>
        /// Gets the raw records from the source
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<object> GetRecords()
        {
            // Entries is not initialized, so this returns null until a list is assigned.
            return Entries;
        }
    }

    /// <summary>
    /// Single identity information entry
    /// </summary>
    public class IdentityInformationEntryResult
    {
        /// <summary>
        /// Class of the information
        /// </summary>
        public Type Class;

        /// <summary>
        /// Service providing the information
        /// </summary>
        public object Service;

        /// <summary>
        /// Instance of the information
        /// </summary>
        public object Instance;

        /// <summary>
        /// State of the entry
        /// </summary>
        public ObjectState State;

        /// <summary>
        /// Time of the last completion
        /// </summary>
        public DateTime LastCompleted;

        /// <summary>
        /// Information items
        /// </summary>
        public object[] Items;
    }
}
