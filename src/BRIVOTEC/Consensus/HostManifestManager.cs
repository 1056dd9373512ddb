/*
 * Answers a manifest relay request by passing its header fields and remaining body to the function
 * driver and streaming the driver's reply back. The response header is written before the response
 * is handed to the network, and any content follows through the spooled body. Failures are logged
 * as warnings and rethrown.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using Common;
using Common.Stateful;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;



namespace BRIVOTEC.Consensus
{
	internal class HostManifestManager: StatefulObject
	{
		public async Task ReceiveMessage(IFunctionCallContext fcc, RelayMessage request)
		{
			MemoryStream buffer = null;
			IConsensusNode node = (IConsensusNode)fcc.ConsensusNode;

			BRIVOTEC.Diagnostics.DebugVerifier.Assert(request.IsRequest);

			try
			{
				ManifestMessageHeader header = ManifestHeaderSerializer.Deserialize(request.Body);
				buffer = new MemoryStream();
				// The header has already been read from the stream, so the buffer holds only the
				// bytes that follow it.
				await request.Body.CopyToAsync(buffer);

				ManifestRequest qm = new ManifestRequest();
				qm.Action = header.Action;
				qm.ContentType = header.ContentType;
				qm.Content = buffer.ToArray();
				ManifestResponse rm = CUBEFunctionDriver.Manifest(fcc,qm);

				header = new ManifestMessageHeader();
				header.ContentType = rm.ContentType;

				RelayMessage response = RelayMessage.CreateResponse(request);
				response.Body.EnableSpooling();
				response.Type = request.Type;
				ManifestHeaderSerializer.Serialize(header,response.Body);
				node.SendToNetwork(response);

				if ( rm.Content != null )
				{
					// Content is written after SendToNetwork; FlushAsync below completes the
					// spooled body.
					response.Body.Write(rm.Content);
				}

				await response.Body.FlushAsync();
			}
			catch ( Exception exception )
			{
				Log.CreateWarning().WithHeader("E5244-09: CUBE host MANIFEST manager error:").WithFormattedData(request)
					.WithExceptionData(exception).Submit();
				throw;
			}
			finally
			{
				buffer?.Dispose();
			}
		}
	}
}
