/*
 * Configuration modification results and their record source; each result pairs a key with its new
 * value and a disposition, and GetRecords returns the Items list itself, which starts empty.
 */
using System.Collections.Generic;

using QUASADEX.Commands.Namespace;

using Common;

namespace QUASADEX.Commands.Platform.Results
{
    public class PlatformConfigurationModificationCollection : RecordSource<PlatformConfigurationModificationResult>
    {
        public override IEnumerable<object> GetRecords()
        {
            return Items;
        }

        public List<PlatformConfigurationModificationResult> Items = new List<PlatformConfigurationModificationResult>();
    }

    public class PlatformConfigurationModificationResult
    {
        public string Key;
        public string NewValue; // Can be null indicating the key was removed.
        public ObjectState Disposition;
    }
}
