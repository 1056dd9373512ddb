/*
 * Holds a listed URL container and its items, with GetRecords exposing the Items list as records;
 * each item collects action descriptors through chained WithAction calls.
 */
using System.Collections.Generic;
using QUASADEX.Commands.Workspace;

namespace QUASADEX.Commands.Presentation.Results
{
    public class UrlCollectionResult : RecordSource<UrlContainerItemResult>
    {
        /// <summary>
        /// Returns the live Items list, not a copy.
        /// </summary>
        public override IEnumerable<object> GetRecords()
        {
            return this.Items;
        }

        public List<UrlContainerItemResult> Items = new List<UrlContainerItemResult>();

        public string ContainerURI;
        public string Tag;
    }

    public class UrlContainerItemResult
    {
        public string Name;
        public string Title;
        public string URI;
        public string[] Tags;
        public bool IsContainer;
        public string Icon;
        public List<ActionCommandDescriptor> Commands = new List<ActionCommandDescriptor>();

        /// <summary>
        /// Recreates Commands if it was set to null, appends the descriptor and returns this, so
        /// item.WithAction(a).WithAction(b) adds two descriptors.
        /// </summary>
        public UrlContainerItemResult WithAction(ActionCommandDescriptor ad)
        {
            this.Commands = this.Commands ?? new List<ActionCommandDescriptor>();
            this.Commands.Add(ad);
            return this;
        }
    }
}
