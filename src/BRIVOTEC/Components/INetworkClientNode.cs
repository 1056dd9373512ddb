/*
 * Contract for a client node that connects, optionally forcing a fresh lookup, and asynchronously
 * exchanges an input stream for a response stream.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BRIVOTEC.Network;

namespace BRIVOTEC.Components;

public interface INetworkClientNode
{
    #region Methods

    Task Connect(bool forcelookup = false);
    Task<Stream> TransactStream(Stream input, NetworkAddress serviceaddress = null, CancellationToken cts = default(CancellationToken), byte[] accesstoken = null, long? session = null);
    #endregion
}
