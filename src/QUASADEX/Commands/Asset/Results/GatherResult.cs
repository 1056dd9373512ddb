/*
 * Holds gather outcomes keyed by name; the collection exposes its Results list as its records.
 */
using Common;
using System.Collections.Generic;
namespace QUASADEX.Commands.Asset.Results
{
    public class GatherResult
    {
        public string Key;
        public object Value;
        public object Error;
    }

    public class GatherResultCollection : RecordSource<GatherResult>
    {
        public List<GatherResult> Results;

        /// <summary>
        /// Yields null when Results was never set.
        /// </summary>
        public override IEnumerable<object> GetRecords() => this.Results;
    }
}
