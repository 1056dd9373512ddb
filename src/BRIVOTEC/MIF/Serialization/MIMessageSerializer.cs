/*
 * Converts management-information messages to and from their wire form. Install registers this
 * serializer under type 0x0105, and Deserialize dispatches on that ID. Each message is written as
 * one flags byte followed by whichever fields are present. The content object travels as a byte
 * buffer produced by MISerializer.
 */
using BRIVOTEC.MIF.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Abstract;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Physical.Serialization;

using MIF.Serialization;

using System;
using System.IO;

namespace BRIVOTEC.MIF.Serialization
{
	public class MIMessageSerializer : IMessageSerializer
	{
		/// <summary>
		/// Any type ID other than 0x0105 throws NotSupportedException.
		/// </summary>
		public Message Deserialize(MessageType type, MessageReader reader) => type.TypeID switch
		{
			ManagementInformationMessage.TypeID => DeserializeMessage(reader),

			_ => throw new NotSupportedException($"E4063-01: message-type [{type}] was not supported.")
		};

		public void Serialize(MessageWriter writer, Message message)
		{
			if (message is ManagementInformationMessage miMessage)
				SerializeMessage(writer, miMessage);
			else
				throw new NotSupportedException($"E4063-02: message [{message}] serialization not supported.");
		}

		public static void Install()
		{
			MessageTypeRegistry.Instance.Register(ManagementInformationMessage.TypeID, typeof(MIMessageSerializer));
		}

		#region Implementation

		void SerializeMessage(MessageWriter writer, ManagementInformationMessage message)
		{
			int flags = 0;
			// Bit 0x01 marks content and 0x02 marks error text. For example, content with no error
			// gives flags 1, and both give 3. Null fields are left out entirely.
			flags |= (message.Content == null) ? 0 : 0x01;
			flags |= (message.ErrorMessage == null) ? 0 : 0x02;

			writer.Write((byte)flags);

			// Content is written before the error text, and DeserializeMessage reads them in the
			// same order.
			if ((0x01 & flags) != 0) writer.WriteBuffer(SerializeContent(message.Content));
			if ((0x02 & flags) != 0) writer.Write(message.ErrorMessage);
		}

		Message DeserializeMessage(MessageReader reader)
		{
			// A field whose bit is clear stays null, and this method sets only Content and
			// ErrorMessage on the new message.
			int flags = reader.ReadByte();

			var message = new ManagementInformationMessage();
			if ((0x01 & flags) != 0) message.Content = DeserializeContent(reader.ReadBuffer());
			if ((0x02 & flags) != 0) message.ErrorMessage = reader.ReadString();

			return message;
		}


		byte[] SerializeContent(object content)
		{
			// Each call builds a fresh MISerializer and stream, and ToArray returns the bytes that
			// were written.
			using var writer = new MemoryStream();
			var serializer = new MISerializer();
			serializer.Serialize(content, writer);
			return writer.ToArray();
		}

		object DeserializeContent(byte[] bytes)
		{
			using var reader = new MemoryStream(bytes);
			var deserializer = new MISerializer();
			return deserializer.Deserialize(reader);

		}
		#endregion
	}
}
