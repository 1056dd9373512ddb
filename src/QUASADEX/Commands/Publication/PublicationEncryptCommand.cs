using System.Collections.Generic;
using QUASADEX.Commands.Security;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Publication
	{
	/// <summary>
	/// Represents the command to encrypt a publication or other content.
	/// </summary>
	public class PublicationEncryptCommand : ICommandWithStreamResult
        {
		#region Public Fields

		/*! The content. */
		public object Content;

		/*! The recipient identities. */
		public List<object> Recipients = new List<object>();

		/*! The sender identity. */
		public object Sender;

		#endregion Public Fields
		}
	}
