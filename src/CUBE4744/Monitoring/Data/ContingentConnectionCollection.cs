/*
 * Record source holding the results of a connection listing; GetRecords hands out the Connections
 * list exactly as the caller assigned it, and returns null until it is assigned.
 */
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using Common;
using BRIVOTEC.Consensus.Client;
using System.Collections.Generic;
using BRIVOTEC.Consensus.Client.Operations;
using QUASADEX.Database;
using QUASADEX.Commands;

namespace CUBE4744.Monitoring.Data
{
    public class ContingentConnectionCollection : RecordSource<ContingentConnectionResult>
    {
        public List<ContingentConnectionResult> Connections;

        public override IEnumerable<object> GetRecords() => Connections;
    }
}
