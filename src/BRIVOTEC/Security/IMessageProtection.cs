namespace BRIVOTEC.Security
{
	/// <summary>
	/// 	Allocation, verification of message ordering and timeliness.
	/// </summary>
	public interface IMessageProtection
    {
		/// <summary>
		/// Called by the message context to allocate a sequence within the context of the session that uniquely
		/// defines the authentication exchange and its associated messages.
		/// 
		/// On a per message context basis, may be utilized to determine valid sequence ordering (check),
		/// and uniqueness (check).
		/// </summary>
		long GenerateSequenceNumber();
		/// <summary>
		/// Utilized to verify the sequencing number of a pending query.
		/// </summary>
		bool VerifySequenceNumber(long argument);
	}
}
