/*
 * Diagnostic view of an adapter: its active message contexts, plus a settable switch for showing
 * connector frames.
 */
using System.Collections.Generic;

using BRIVOTEC.Network.Abstract;

namespace BRIVOTEC.Network.Diagnostics
{
	public interface INetworkAdapterDiagnostics
    {
        IEnumerable<IMessageContext> ActiveContexts {
            get;
        }
        bool ShowConnectorFrames {
            get; set;
        }
    }
}
