using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Storage.Abstract;
using BRIVOTEC.Storage.Serialization;

namespace BRIVOTEC.Storage.Data
{
    /// <summary>
    /// A relayed STOR function produces a relayed result.
    /// </summary>
    public class PutRelayResult : StorageActionResult
    {
    }
}
