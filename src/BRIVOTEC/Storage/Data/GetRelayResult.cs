/*
 * Outcome of a relayed GET, adding nothing to the base result.
 */
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Storage.Serialization;
using BRIVOTEC.Storage.Abstract;

namespace BRIVOTEC.Storage.Data
{
    public class GetRelayResult : StorageActionResult
    {
    }
}
