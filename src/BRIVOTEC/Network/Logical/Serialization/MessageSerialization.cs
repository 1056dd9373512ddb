using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Exceptions;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using System;

namespace BRIVOTEC.Network.Logical.Serialization
{
	/// <summary>
	/// M4049-08: static message serialization class.
	/// </summary>
	public static class MessageSerialization
	{
		/// <summary>
		/// M4049-08: serialize message object into a message stream object.
		/// </summary>
		public static RelayMessage SerializeMessage(Message message)
		{
			RelayMessage relay;

			// An existing relay is returned as is, without being serialized again.
			if (message is RelayMessage casted)
			{
				relay = casted;
			}
			else
			{
				relay = NetworkMessageFactory.CreateRelayMessage(message);
			}

			return relay;
		}

		/// <summary>
		/// M4049-08: deserialize message object from a relay message.
		/// </summary>
		public static Message DeserializeMessage(RelayMessage argument)
		{
			Message message;
			// The serializer is chosen by type id; an unregistered type throws before the body is
			// read.
			IMessageSerializer serializer = MessageSerialization.SelectSerializer(argument.Type);

			// leaveOpen keeps the relay body usable after the reader is disposed.
			using (MessageReader reader = new MessageReader(argument.Body, leaveOpen: true))
			{
				message = serializer.Deserialize(argument.Type, reader);
			}

			// Envelope fields live on the relay, not in the body, so they are copied over after
			// deserializing and overwrite anything the serializer set.
			message.Sender = argument.Sender;
			message.Recipient = argument.Recipient;
			message.Timestamp = argument.Timestamp;
			message.RequestTimestamp = argument.RequestTimestamp;
			message.AuthenticationData = argument.AuthenticationData;
			message.Hop = argument.Hop;
			return message;
		}

		/// <summary>
		/// M3305-05: serialize message object to a stream.
		/// </summary>
		public static RelayStream SerializeToStream(Message message)
		{
			RelayStream stream;
			IMessageSerializer serializer = MessageSerialization.SelectSerializer(message);

			stream = new RelayStream();
			// Set before any write so the stream is in serializer mode for the whole body.
			stream.ForSerializer = true;

			using (MessageWriter writer = new MessageWriter(stream, leaveOpen: true))
			{
				serializer.Serialize(writer, message);
			}

			// writer must be flushed, before returning.
			stream.Flush();
			return stream;
		}

		/// <summary>
		/// M3992-08: return serializer for specified message type.
		/// </summary>
		public static IMessageSerializer SelectSerializer(Message message)
		{
			return MessageSerialization.SelectSerializer(MessageClass.GetMessageType(message));
		}


		/// <summary>
		/// M3992-08: return serializer for specified message type.
		/// </summary>
		public static IMessageSerializer SelectSerializer(MessageType mt)
		{
			IMessageSerializer serializer = null;
			Type serializerType = MessageTypeRegistry.Instance.Lookup(mt.TypeID);

			if (serializerType != null)
			{
				// A fresh serializer is created per call, so serializers hold no shared state
				// between messages.
				serializer = (IMessageSerializer)Activator.CreateInstance(serializerType);
			}

			if (serializer == null)
			{
				throw new NotSupportedException("E3988-02: serializer for typeid 0x" + mt.TypeID.ToString("X4") + " was not found.");
			}
			return serializer;
		}
	}
}
