namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// The type of a message as it travels: a 16-bit type identifier, read as a
	/// <see cref="MessageKind"/>.
	/// </summary>
	public class MessageType
	{
		/// <summary>
		/// Type identifier 0, the type of a relay message that carries no typed body.
		/// </summary>
		public static MessageType Bare => new MessageType();

		public ushort TypeID { get; set; }

		public MessageKind Kind => (MessageKind)TypeID;

		public MessageType()
		{
		}

		public MessageType(ushort typeid)
		{
			TypeID = typeid;
		}

		public MessageType(MessageKind kind) : this((ushort)kind)
		{
		}

		public override string ToString() => Kind.ToString();
	}
}
