/*
 * GET command, which carries only the key, length and retention it inherits.
 */
using BRIVOTEC.Storage.Abstract;

namespace BRIVOTEC.Storage.Data
{
    public class GetRelayParameters : StorageCommand
    {
    }
}
