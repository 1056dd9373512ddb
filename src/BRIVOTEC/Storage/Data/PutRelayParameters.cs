/*
 * PUT command, whose inherited fields are passed on to the store.
 */
using BRIVOTEC.Storage.Abstract;

namespace BRIVOTEC.Storage.Data
{
    public class PutRelayParameters : StorageCommand
    {
    }
}
