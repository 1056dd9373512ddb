using System;
using System.IO;
using System.Linq;

using Common;
using BRIVOTEC.Consensus.Client.Operations.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Serialization;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;

namespace BRIVOTEC.Consensus.Client.Operations
{
/// <summary>
/// Exchanges a manifest with the network: one direct request carrying a header and the request
/// content, and one direct response whose header and remaining body become the response properties.
/// </summary>
public class ManifestOperation : Operation
	{
	/// <summary>Action to be performed with the request content.</summary>
	public string		Action				{ get; set; }
	/// <summary>Content associated with the request, if any.</summary>
	/// <remarks>The <c>RequestContentType</c> is expected to indicate the content type (media type).</remarks>
	/// <seealso cref="RequestContentType"/>
	public byte[]		RequestContent		{ get; set; }
	/// <summary>Type of data contained by <c>RequestContent</c> when applicable.</summary>
	/// <remarks>The <c>RequestContentType</c> is expected to indicate the media-type.</remarks>
	/// <seealso cref="RequestContent"/>
	public string		RequestContentType	{ get; set; }
	
	/// <summary>Content associated with the response, if any.</summary>
	/// <remarks>The <c>ResponseContentType</c> is expected to indicate the media-type.</remarks>
	/// <seealso cref="ResponseContentType"/>
	public byte[]		ResponseContent		{ get; private set; }
	/// <summary>Media type of content returned with the response if any.</summary>
	public string		ResponseContentType	{ get; private set; }
	
	public override string OperationName { get => "MANIFEST";}

	/// <summary>
	/// A new operation registers unless Action is changed before it starts.
	/// </summary>
	public
	ManifestOperation()
		{
		// default action ...
		Action = "register";
		}

	protected override void
	OnTransactBefore()
		{
		switch(State)
			{
			// The request goes out only from the initial state; once Working, later calls send
			// nothing more.
			case Initial init:
				SendManifestRequest();
				SetState(new Working());
				break;
			default:
				break;
			}
		}
	
	protected override void
	OnTransact(BRIVOTEC.Network.Message message)
		{
		switch(message)
			{
			case RelayMessage { Type: {Kind:MessageKind.DirectRequest} } relay:
				ReceiveManifestResponse(relay);
				break;
			default:
				base.OnTransact(message);
				break;
			}
		}
	
	private async void
	SendManifestRequest()
		{
		MemoryStream buffer = null;
		try
			{
			var header = new ManifestMessageHeader();
			header.ContentType = this.RequestContentType;
			header.Action = this.Action;
			// The header is serialized into the body before Send and the content is copied after
			// it, so the body is written after the message is handed over and the header always
			// precedes the content.
			var request = new RelayMessage(body:null);
			request.Sender = this.Context.Address;
			request.Type = new MessageType(MessageKind.DirectRequest);
			ManifestHeaderSerializer.Serialize(header,request.Body);

			Send(request);
		
			// A null RequestContent makes the MemoryStream constructor throw, which ends up in the
			// warning below and leaves the operation in Working.
			using (var body = buffer = new MemoryStream(this.RequestContent))
				{
				await buffer.CopyToAsync(request.Body);
				}
			
			await request.Body.FlushAsync();
			}
		catch(Exception x)
			{
			Warning(true,"W5242-09: manifest request sending failed.",x);
			}
		}

	/// <summary>
	/// The body holds the header first; everything after it is taken as the response content, so an
	/// empty remainder yields an empty array, not null.
	/// </summary>
	private async void
	ReceiveManifestResponse(RelayMessage relay)
		{
		MemoryStream buffer = null;
		try
			{
			var header = ManifestHeaderSerializer.Deserialize(relay.Body);
			this.ResponseContentType = header.ContentType;
			buffer = new MemoryStream();
			await relay.Body.CopyToAsync(buffer);
			this.ResponseContent = buffer.ToArray();
			
			SetState(new Succeeded());
			}
		catch(Exception x)
			{
			Warning(true,"W5242-10: manifest response parsing failed.",x);
			// A failed parse marks the whole operation failed, unlike a failed send, which only
			// warns.
			SetFailed(x);
			}
		finally
			{
			buffer?.Dispose();
			}
		}
	
	private class
	Working : StateBase
		{}
	}
}
