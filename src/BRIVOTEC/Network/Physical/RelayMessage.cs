using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Physical.Serialization;
using System;
using Common;

namespace BRIVOTEC.Network.Physical
{
	public class RelayMessage : Message
	{
		/// <summary>
		/// Gets a value indicating whether this instance is completed.
		/// </summary>
		public bool IsBodyComplete
		{
			// The body counts as complete once its stream no longer accepts writes.
			get => !Body.CanWrite;
		}

		public bool IsTyped
		{
			// A type ID of zero means the message carries no specific type.
			get => Type.TypeID != 0;
		}

		/// <summary>
		/// Gets the relay content body stream.
		/// </summary>
		[ObjectDebugCompact]
		public RelayStream Body
		{
			get;
		}

		public MessageType Type;

		/// <summary>
		/// Gets the unique key of the session this relay message is associated with and that of the original message.
		/// </summary>
		/// <remarks>
		/// By indicating the original message's unique key, the relay message handler is provided
		/// the opportunity to verify correct request-to-response associations.
		/// </remarks>
		public long Session;

		/// <summary>
		/// Gets the remote adapter (the relay) to which routed messages are forwarded.
		/// </summary>
		/// <remarks>
		/// Before relaying messages are relayed to the connector of the specified remote adapter.
		/// In cases where no connector points to the specified remote adapter, the message is dropped.
		/// Upon response submission, the remote adapter is ignored and the response is routed to the
		/// recipient as specified in the message envelope.
		/// </remarks>
		public NetworkAddress Via;

		/// <summary>
		/// Gets the optional setup of the message body to initiate a relay connection.
		/// </summary>
		public RelaySetupData Setup;

		/// <summary>
		/// Initializes a new instance of the <see cref="RelayMessage"/> class.
		/// </summary>
		public RelayMessage(RelayStream body = null)
		{
			Body = body ?? new RelayStream();

			Type = MessageType.Bare;
		}

		public RelayMessage(Message message, RelayStream body = null, MessageType type = null) : this(body)
		{
			// A null type keeps the Bare type set by the base constructor.
			Type			= type ?? Type;

			Sender			= message.Sender;
			Recipient		= message.Recipient;
			Timestamp		= message.Timestamp;
			RequestTimestamp= message.RequestTimestamp;
			AuthenticationData = message.AuthenticationData;
			Hop				= message.Hop;
		}

		/// <summary>
		/// Creates a new instance of the <see cref="RelayMessage"/> as the response of the specified request message.
		/// </summary>
		/// <param name="request">The protocol message to associate to.</param>
		/// <returns></returns>
		/// <remarks>
		/// The <code>Sender</code>, <code>Recipient</code>, <code>RequestTimestamp</code> and <code>Session</code> properties are set accordingly.
		/// The <code>Timestamp</code> is not set and must be assigned before transmission of the created instance.
		/// </remarks>
		public static RelayMessage CreateRequest()
		{
			// Sender and Recipient are assigned by the caller; the timestamp marks it a request.
			return new RelayMessage(null) { Timestamp = UniqueTimeSource.GetUniqueTime() };
		}

		public static RelayMessage CreateResponse(RelayMessage request)
		{
			// Timestamp is left unset and must be assigned before sending; Via and Setup are not
			// copied.
			return new RelayMessage(null)
			{
				Sender				= request.Recipient,
				Recipient			= request.Sender,
				Session				= request.Session,
				RequestTimestamp	= request.Timestamp,
			};
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents this instance.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents this instance.
		/// </returns>
		public override string ToString() => "REL(" + (IsRequest ? "Q" : "R") + "," + Sender.ToPrintableString() + "," + Recipient.ToPrintableString() + "," + Type.Kind.ToString() + "," + Session + ")";
	}
}
