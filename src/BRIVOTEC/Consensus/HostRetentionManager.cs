/*
 * Answers a retention relay request: the whole body is buffered and deserialized into a retention
 * request, passed to the function driver, and the serialized result is sent back as a response
 * with the request's message type.
 */
using System;
using System.IO;
using System.Threading.Tasks;

using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;

using global::Serialization.S4450;



namespace BRIVOTEC.Consensus
{
	internal class HostRetentionManager
	{

		private IS4450Serializer Serializer => CUBE4450Serializer.Instance;

		public async Task ReceiveMessage(IFunctionCallContext fcc, RelayMessage request)
		{
			IConsensusNode node = (IConsensusNode)fcc.ConsensusNode;
			MemoryStream buffer = null;

			try
			{
				buffer = new MemoryStream();
				await request.Body.CopyToAsync(buffer);
				// Rewinds after copying; otherwise deserialization would start at the end of the
				// buffer and read nothing.
				buffer.Position = 0;
				
				RetentionRequest qretain = Serializer.DeserializeFromStream<RetentionRequest>(buffer);
				RetentionResponse rretain = CUBEFunctionDriver.Retain(fcc,qretain);

				RelayMessage response = RelayMessage.CreateResponse(request);
				response.Body.EnableSpooling();
				response.Type = request.Type;
				Serializer.SerializeToStream(response.Body,rretain);
				node.SendToNetwork(response);
				await response.Body.FlushAsync();
			}
			finally
			{
				buffer?.Dispose();
			}
		}
	}
}
