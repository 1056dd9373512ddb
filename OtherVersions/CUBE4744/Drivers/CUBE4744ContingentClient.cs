/*
 * Wraps a contingent client node as an ICUBE4365Client that turns each call into one node
 * operation. It builds the operation from a consensus key made from the caller's bytes, runs it
 * through Node.Execute and copies the operation's output into the data types the interface
 * returns. Attach, Query, Status and Control attach the lazily built Security context. Get and Put
 * do not attach it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using BRIVOTEC.Network;

using Common;

using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Consensus.Client.Operations;



using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Consensus.Factory;
using System.IO;

using DRATAVEL;
using DRATAVEL.Data;
using DRATAVEL.Security;
using BRIVOTEC.Security;

namespace CUBE4744.Drivers
{
	public partial class CUBE4744ContingentClient:ICUBE4365Client
	{
		public IAccessTokenFactory	TokenFactory{get;set;}
		public String Location { get; set; }
		public bool UseWebSocket { get; set; }

		protected IContingentClientNode	Node { get; }
		public X509Certificate2	UserCredential { get; }
		/// <summary>
		/// Built on first read of Security, not in the constructor. It holds null when the client
		/// was created without a certificate, and the operations then get a null Security.
		/// </summary>
		readonly Lazy<IClientSecurityContext>	_security;
		public IClientSecurityContext			Security { get => _security.Value; }

		public object Credential {get;set;}

		internal CUBE4744ContingentClient
			(
				IContingentClientNode	node,
				X509Certificate2 cred
			)
		{
			// A missing node fails here at construction rather than at the first call. A null
			// certificate is accepted.
			this.Node = node ?? throw new ArgumentNullException("node");
			this.UserCredential = cred;
			this._security = new Lazy<IClientSecurityContext>(this.ValidateSecurityContext);
		}

		IClientSecurityContext ValidateSecurityContext()
		{
			var ser = this.UserCredential == null ? null : new ClientSecurityContext(this.UserCredential);
			return ser;
		}

		public void Dispose()
		{

		}

		#region ICUBE4365Client implementation

		/// <summary>
		/// Runs one attach operation per parameter, one after another, each awaited before the next
		/// starts. Failures are collected, not thrown at once. After the loop, any failure makes
		/// the whole call throw, and the accepted results are then not returned. Example: with
		/// three parameters where the second is rejected, all three run and one AggregateException
		/// with one inner error is thrown.
		/// </summary>
		public async Task<DRATAVEL.Data.AttachResponse> Attach(byte[] anchorkey, params AttachParameters[] parameters)
		{
			List<Exception> errors = new List<Exception>();
			var key = ConsensusKeyFactory.FromBytes(anchorkey);
			var	result = new DRATAVEL.Data.AttachResponse();
			result.AnchorKey = anchorkey;
			result.Results = new List<DRATAVEL.Data.AttachResult>();

			foreach(var p in parameters)
			{
				using(var attach = new AttachOperation(key, p))
				{
					attach.Security = this.Security;
					await this.Node.Execute(attach);

					var	response = attach.AttachResponse;
					// A reply counts only if it carries exactly one result. A missing list counts
					// as zero results, and two or more results also fail.
					if (response == null)
					{
						errors.Add( new ApplicationException("E4769-14: attach response not received.") );
					}
					else if ( 1 != (response.Results?.Count ?? 0) )
					{
						errors.Add( new ApplicationException("E4771-01: attach response incomplete.") );
					}
					else
					{
						var ar = response.Results.First();
						if (ar.Disposition == AttachDisposition.Reject)
						{
							// A rejection without its own message gets the fixed fallback code.
							string errmsg = ar.ErrorMessage ?? "E4771-02: attach result unspecified error.";
							errors.Add( new ApplicationException(errmsg) );
						}
						else
						{
							result.Results.Add( ar );
						}
					}
				}
			}

			if (0 < errors.Count)
			{
				throw new AggregateException( errors );
			}

			return result;
		}

		/// <summary>
		/// The whole content is buffered in memory; the returned stream is rewound to its
		/// start after the write.
		/// </summary>
		public async Task<Stream> Get(byte[] streamkey, object parameter = null)
		{
			var ckey = ConsensusKeyFactory.FromBytes(streamkey);
			MemoryStream result;
			using(var get = new GetOperation(ckey))
			{
				result = new MemoryStream();
				get.Content = result;
				await this.Node.Execute(get);
			}
			// The operation has written into the stream and left it at its end, so it is rewound
			// for the caller.
			result.Position = 0;
			return result;
		}

		public async Task<byte[]> Put(Stream source, PutParameters parameter = null)
		{
			// The source must be seekable, because its position is set both before hashing and
			// before the upload.
			source.Position = 0;
			var	bin = source.ToSHA256();
			// The content key is derived from the hash bytes of the stream content, so identical
			// content gives the same key.
			var contentkey = ConsensusKeyFactory.FromBytes(bin);
			// Rewound again because the hash pass may have moved the position, and the upload must
			// read from the start.
			source.Position = 0;

			PutOperation put;
			using(put = new PutOperation(contentkey))
			{
				put.ContentSource = source;
				await this.Node.Execute(put);
			}

			var result = put.Key.Bytes;
			return result;
		}

		public async Task<QueryResponse> Query(QueryRequest request)
		{
			var anchor = ConsensusKeyFactory.FromBytes(request.AnchorKey);
			using(var query = new QueryOperation(anchor))
			{
				query.Security = this.Security;
				await this.Node.Execute(query);
				var response = new QueryResponse();
				// The reply echoes the requested anchor key, not a key taken from the operation.
				response.AnchorKey = request.AnchorKey;
				response.Attachments = query.QueryResponse.Attachments;
				return response;
			}
		}

		public async Task<StatusResponse> Status(StatusRequest request = null)
		{
			var operation = new StatusOperation();
			operation.Security = this.Security;
			await this.Node.Execute(operation);
			// Yields null when the operation produced no responses. Any responses after the first
			// are dropped.
			var response = operation.Responses.FirstOrDefault();
			return response;
		}

		public async Task<DRATAVEL.Data.ControlResponse> Control(DRATAVEL.Data.ControlRequest request)
		{
			using(var control = new BRIVOTEC.Consensus.Client.Operations.Abstract.ControlOperation())
			{
				control.Security = this.Security;
				control.Action = request.Action;
				await this.Node.Execute(control);
				var response = new DRATAVEL.Data.ControlResponse();
				response.ContentType = control.OutputContentType;
				response.Content = control.Output.ToArray();
				return response;
			}
		}

		#endregion ICUBE4365Client implementation
	}
}
