using System;
using Communication.Interfaces;

namespace Communication.Interfaces.Mail
{
	/// <summary>
	/// Represents a mailbox entry
	/// </summary>
	public interface IMailBoxEntry : IServiceProvider
	{
		/// <summary>
		/// Gets the mail box session
		/// </summary>
        IMailBoxSession Session { get; }
		/// <summary>
		/// Gets the message index number
		/// </summary>
		int Index { get; }
		/// <summary>
		/// Gets the size of the message
		/// </summary>
		long MessageSize { get; }
		/// <summary>
		/// Gets the unique message key
		/// </summary>
		string MessageKey { get; }
		/// <summary>
		/// Gets the current status of the message
		/// </summary>
        MailMessageFlags Flags { get; }
		/// <summary>
		/// Indicates the folder where this message is stored
		/// </summary>
		MailBoxFolderName Folder { get; }
		/// <summary>
		/// Gets the actual message
		/// </summary>
        IMailMessage Message { get; }
		/// <summary>
		/// Gets the message send time
		/// </summary>
		DateTime SendTime { get; }
		/// <summary>
		/// Gets the arrival time of the message
		/// </summary>
		DateTime ReceivedTime { get; }
		/// <summary>
		/// Gets the URI that refers to the mail message
		/// </summary>
		string URI { get; }
	}
}
