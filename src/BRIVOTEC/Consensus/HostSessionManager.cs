/*
 * Handles stream session requests for a network node: the request body is deserialized, status
 * requests go to the function driver, and the returned status items are rewritten with this node's
 * own details before being serialized into a reply to the sender. Any failure during the
 * transaction is logged and returned as an error indication instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.Stateful;
using DRATAVEL.Data;
using DRATAVEL.Network;
using DRATAVEL.Network.Abstract;
using DRATAVEL.Serialization;
using BRIVOTEC.Diagnostics;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;

using global::Serialization.S4450;



namespace BRIVOTEC.Consensus
{
	internal class HostSessionManager: StatefulObject
	{
		public NetworkConsensusNode Node
		{ get; }

		public static IS4450Serializer Serializer = new CUBE4450Serializer();

		public HostSessionManager(NetworkConsensusNode node)
		{
			Node = node;
		}

		/// <summary>
		/// An iterator, so nothing, including deserialization, runs until the caller enumerates the
		/// result; it yields exactly one response.
		/// </summary>
		public IEnumerable<Message> ReceiveMessage(IFunctionCallContext fcc, RelayMessage request)
		{
			DebugVerifier.Assert(request.Type.Kind == BRIVOTEC.Network.MessageKind.Stream);
			
			// The reply swaps sender and recipient and carries the request's timestamp.
			var response = new RelayMessage();
			response.Recipient = request.Sender;
			response.Sender = request.Recipient;
			response.RequestTimestamp = request.Timestamp;
			response.Type = request.Type;

			// Deserialization sits outside the try, so a malformed body throws to the enumerating
			// caller rather than becoming an error indication.
			Object input = Serializer.DeserializeFromStream<Object>(request.Body);
			Object output; 

			try
			{
				output = Transact(fcc,input,request.Sender);
			}
			catch ( Exception xcpt )
			{
				Warning(true,"U4762-17: CUBE session HOST error: " + xcpt.Message,xcpt);
				output = new ErrorIndication() {ErrorMessage = xcpt.ToSummaryString()};
			}

			Serializer.SerializeToStream(response.Body,output);
			response.Body.Flush();
			yield return response;
		}

		protected Boolean ShowIO => false;

		/*
		 * Responsible for transactions to and from a network CUBE session instance.
		 */

		private Object Transact(IFunctionCallContext fcc, Object input, NetworkAddress sender)
		{
			Object output;

			if ( input is StatusRequest status )
			{
				var outuput = new List<Object>();
				Trace(ShowIO,"W4762-23: CUBE session STATUS ----- " + sender + " ---->",ObjectDebugFormatter.ToDebugString(status));
				StatusResponse response = CUBEFunctionDriver.Status(fcc,status);
				response.Items = ConvertStatusItems(response.Items).ToList();
				output = response;
				Trace(ShowIO,"W4762-23: CUBE session STATUS <---- " + sender + " -----",ObjectDebugFormatter.ToDebugString(output));
			}
			else
			{
				// Any other input type, including null, is unsupported; ReceiveMessage turns this
				// exception into an error indication.
				throw new NotSupportedException("R4762-18: CUBE host session did not support [" + input + "].");
			}
		
			return output;
		}

		private IEnumerable<Object> ConvertStatusItems(IEnumerable<Object> arguments)
		{
			var items = new List<Object>();

			foreach ( Object item in arguments )
			{
				switch ( item )
				{
					case NodeStatus nodestatus:

						// Node status items for other addresses are dropped; only the item
						// matching this node's address is filled in and passed on.
						if ( ByteArrayComparer.CompareS(nodestatus.LNA,Node.Address.BAddress) == 0 )
						{
							nodestatus.IsConsensusNode = Node.IsReady;
							nodestatus.NumberOfNodes = Node.Contingent.NumberOfConsensusNodes;
							nodestatus.NumberOfKeys = Node.Urn.Count;

							yield return nodestatus;
						}

						break;

					case RepositoryStatus repostat:

						repostat.Location = "cube:" + Node.ContingentName;
						repostat.Owner = "owner.example/OWNER-ID-PLACEHOLDER";
						repostat.Kind = RepositoryKind.ConsensusNetwork;

						yield return repostat;
						break;
						
					case ServerStatus serverstatus:

						serverstatus.ProductName = "CUBE Unity 5239";
						yield return serverstatus;
						break;
										
					default:
						// Items of any other type pass through unchanged.
						yield return item;
						break;
				}
			}
		}
	}
}
