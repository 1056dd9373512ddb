using System;
using QUASADEX.Attributes;
using Common;
using QUASADEX.Language.Syntax;

namespace QUASADEX.Commands.Routing.Results
	{
	/// <summary>
	/// Represents information about an end-point connection.
	/// </summary>
	public class RouterSessionInfo
		{
		/*! The identifier of the adapter instance. */
		public long AdapterID;

		/// <summary>
		/// Numeric session id, alongside AdapterID.
		/// </summary>
		public long SessionID;

		/// <summary>
		/// Textual identifier of the session, held separately from the numeric SessionID.
		/// </summary>
		public string SessionIdentifier;

		/*! The current state of the session. */
		public ObjectState State;

		/*! The target unique identifier. */
		public BinaryIdentifier Destination;

		/// <summary>
		/// Gets the connected session's implementation instance.
		/// </summary>
		public object Implementation;

		/// <summary>
		/// Gets the date and time this session last received a message.
		/// </summary>
		public DateTime LastReceiveTime;
		}
	}
