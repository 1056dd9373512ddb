namespace Communication.Interfaces.Mail
{
	#region enums
	/// <summary>
	/// Represents the type of mail message format
	/// </summary>
	public enum MailMessageFormat
	{
		/// <summary>
		/// Message is a MIME mail message 
		/// </summary>
		MIME = 0
	}

	/// <summary>
	/// Indicates the attributes of a mail box folder
	/// </summary>
	public enum MailFolderFlags
	{
		/// <summary>
		/// Values are single bits, so flags can be combined with bitwise OR and tested separately.
		/// </summary>
		Noselect = 0x01,
		/// <summary>
		/// A new flag needs the next free bit, 0x04.
		/// </summary>
		Unmarked = 0x02
	}


	/// <summary>
	/// Specifies the name of a mail box folder
	/// </summary>
	public enum MailBoxFolderName
	{
        /// <summary>
        /// Unspecified folder
        /// </summary>
        Unspecified,
		/// <summary>
		/// Incoming mail folder
		/// </summary>
		INBOX, 
		/// <summary>
		/// Outgoing mail folder
		/// </summary>
		SENT, 
		/// <summary>
		/// Messages still in draft folder 
		/// </summary>
		DRAFTS,
		/// <summary>
		/// Trash folder
		/// </summary>
		TRASH, 
		/// <summary>
		/// Purged folder
		/// </summary>
		DELETED 
	}
	#endregion
}
