/*
 * Record source for host map results; GetRecords returns the Results list itself, not a copy.
 */
using System.Collections.Generic;

namespace QUASADEX.Commands.Network.Results
{
    public class NetworkHostMapCollection : RecordSource<NetworkHostMapResult>
    {
        public override IEnumerable<object> GetRecords() => Results;

        public List<NetworkHostMapResult> Results = new List<NetworkHostMapResult>();
    }
}
