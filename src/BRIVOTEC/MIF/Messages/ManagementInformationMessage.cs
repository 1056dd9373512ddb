/*
 * Holds a management-information request or response with optional content and error text;
 * ToString shows MIF-Q or MIF-R with both endpoints.
 */
using BRIVOTEC.Network;

namespace BRIVOTEC.MIF.Messages
{
	public class ManagementInformationMessage : Message
	{
		public const ushort TypeID = 0x0105;

		public object Content;

		public string ErrorMessage;

		public override string ToString() => "MIF-" + ((IsRequest) ? "Q" : "R") + "(" + Sender + "," + Recipient + ")";
	}
}
