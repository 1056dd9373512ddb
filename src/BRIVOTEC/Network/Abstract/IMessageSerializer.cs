using BRIVOTEC.Network.Logical.Serialization;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Network.Logical.Processing;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Defines interface by which a message may be encoded and decoded on the fly to a network stream.
	/// </summary>
	public interface IMessageSerializer
    {
		/// <summary>
		/// Translate a logical message into a binary form and present it to the supplied buffer stream.
		/// </summary>
		void Serialize(MessageWriter writer, Message message);
		/// <summary>
		/// Translates a binary encoded logical message from the supplied buffer into a logical message, 
		/// returns the result as an operand.
		/// </summary>
		Message Deserialize(MessageType type, MessageReader reader);
	}
}
