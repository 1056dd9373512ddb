namespace BRIVOTEC.Network.Logical.Data
{
	/// <summary>
	/// The 16-bit type identifier a relay message carries; its value is the message kind.
	/// </summary>
	public class MessageType
	{
		/// <summary>
		/// The type of a relay that carries no typed message.
		/// </summary>
		public static MessageType Bare => new MessageType(MessageKind.Unspecified);

		public ushort TypeID;

		public MessageKind Kind => (MessageKind)TypeID;

		public MessageType()
		{
		}

		public MessageType(ushort typeid)
		{
			TypeID = typeid;
		}

		public MessageType(MessageKind kind)
		{
			TypeID = (ushort)kind;
		}

		public override string ToString() => Kind.ToString();
	}
}
