using BRIVOTEC.Network.Logical.Processing;
using System;

namespace BRIVOTEC.Network.Abstract
{
	/// <summary>
	/// Defines an interface for interaction with an attached message context treated as an abstract type.
	/// </summary>
	public interface IMessageContext : IDisposable
    {
		/// <summary>
		/// Assigns the message associated to the parent context.
		/// </summary>
        Message? Message {
			// Null when no message is attached to the context.
			get;
		}
		/// <summary>
		/// Provides the current disposition of the engine processing the message.
		/// </summary>
		MPState State {
			// Reaches Completed or Failed once processing ends.
			get;
		}
	}
}
