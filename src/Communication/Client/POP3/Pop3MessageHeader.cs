/*
 * Plain data record for one mailbox message: its index, size and key.
 */
namespace Communication.Client.POP3
{
	public class Pop3MessageHeader
	{
		public long Index;
		public long MessageSize;
		public string MessageKey;
	}
}
