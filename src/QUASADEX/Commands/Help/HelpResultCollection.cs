using QUASADEX.Attributes;
using QUASADEX.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace QUASADEX.Commands.Help
{
    /// <summary>
    /// Collection of help results
    /// </summary>
    [HtmlConverter]
    [HtmlComponent("quasadex.ui.help")]
    [HtmlDecorator("DocumentationDecorationManager")]
    public class HelpResultCollection : IRecordSource
    {
        /// <summary>
        /// Container of the collection
        /// </summary>
        public string Container;

        /// <summary>
        /// Header of the collection
        /// </summary>
        public object Header;

        /// <summary>
        /// Links shown on top
        /// </summary>
        public object[] TopLinks;

        /// <summary>
        /// Nested collections
        /// </summary>
        public HelpResultCollection[] Collections;

        /// <summary>
        /// Entries of the collection
        /// </summary>
        public HelpResultEntry[] Entries;

        /// <summary>
        /// Gets the record type contained in the collection
        /// </summary>
        /// <returns>Record type</returns>
        public Type GetRecordType()
        {
            // The record type is fixed to entries, while nested collections are not part of the
            // records.
            return typeof(HelpResultEntry);
        }

        /// <summary>
        /// Gets the raw records from the source
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> GetRecords()
        {
            // The array is returned as is and can be null when no entries were set.
            return Entries;
        }
    }

    /// <summary>
    /// Single help entry
    /// </summary>
    public class HelpResultEntry
    {
        [HtmlHiddenCell]
        public object DataKey;

        /// <summary>
        /// The data-key and data-method attributes are taken from the DataKey and DataMethod
        /// properties of the same entry.
        /// </summary>
        [HtmlCellClass("help-key")]
        [HtmlAttributePropertyCell("data-key", "DataKey")]
        [HtmlAttributePropertyCell("data-method", "DataMethod")]
        public object Header;

        public string Description;

        [HtmlHiddenCell]
        public string SortKey;

        [HtmlHiddenCell]
        public string DataMethod;
    }
}
