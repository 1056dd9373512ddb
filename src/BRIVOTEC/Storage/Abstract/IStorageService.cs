using BRIVOTEC.Network;
using DRATAVEL.Network.Abstract;

namespace BRIVOTEC.Storage.Abstract
{
    /// <summary>
    /// Serves the storage requests relayed to a node and answers each with its result message.
    /// </summary>
    public interface IStorageService
    {
        Message ProcessRequest(IFunctionCallContext fcc, Message message);
    }
}
