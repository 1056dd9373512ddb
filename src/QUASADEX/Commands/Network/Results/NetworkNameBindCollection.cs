using System.Collections.Generic;

namespace QUASADEX.Commands.Network.Results
{
    public class NetworkNameBindCollection : RecordSource<NetworkNameBindResult>
    {
        public override IEnumerable<object> GetRecords() => Results;

        public List<NetworkNameBindResult> Results = new List<NetworkNameBindResult>();
    }
}
