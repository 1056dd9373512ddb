using System;

namespace Cube.Interface
{
    /// <summary>
    /// Queries attachment records.
    /// </summary>
    public class AttachmentQuery
    {
        /// <summary>
        /// Constructs a default instance.
        /// </summary>
        public AttachmentQuery()
        {
            // By default a query returns content and does not use the forward architecture; all
            // other fields start at their type defaults.
            WantContent = true;
            Forward = false;
        }

        /// <summary>
        /// Gets or sets content types to query for.
        /// </summary>
        public string[] ContentTypes;

        /// <summary>
        /// Gets or sets content indexes to query for.
        /// </summary>
        public string[] Indexes;

        /// <summary>
        /// Gets or sets lower timestamp bounds for query.
        /// </summary>
        public DateTime NotBefore;

        /// <summary>
        /// Gets or sets upper timestamp bounds for query.
        /// </summary>
        public DateTime NotAfter;

        /// <summary>
        /// Gets or sets upper maximum of query results to return.
        /// </summary>
        public int RecordCountLimit;

        /// <summary>
        /// Gets or sets a value that indicates whether to include content 
        /// binary objects in query results, or not.
        /// </summary>
        public bool WantContent;

        /// <summary>
        /// Gets or sets a value that indicates whether SUC transient
        /// forward attachment architecture should be used to resolve.
        /// </summary>
        public bool Forward;

        /// <summary>
        /// Gets or sets names of authorities to accept query signatures from.
        /// </summary>
        public string[] AcceptSigners;

        /// <summary>
        /// Gets or sets boolean value that indicates insert query.
        /// </summary>
        public bool UseInsert;

    }
}
