using System;
using System.Threading.Tasks;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using BRIVOTEC.Security.Abstract;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security
{
	/// <summary>
	/// Represents a client or server side session residing at the logical network layer that are
	/// bound by sequence, session token, protocol, and certificate selectors.
	/// </summary>
	public interface IAuthenticationSession : IDisposable
    {
		/// <summary>
		/// Destination of the session.
		/// </summary>
		NetworkAddress Destination { 
            // Fixed for the session's lifetime, together with Origin.
            get; 
        }
		/// <summary>
		/// Error state, if any.
		/// </summary>
		Exception? Error { 
            get; 
        }
		/// <summary>
		/// Indicates whether the session authentication has completed.
		/// </summary>
		bool IsAuthenticated { 
            get; 
        }
		/// <summary>
		/// Indicates whether the session authentication is handshaking.
		/// </summary>
		bool IsPending { 
            get; 
        }
		/// <summary>
		/// Indicates that the session is responder side, not client.
		/// </summary>
		bool IsResponder { 
            get; 
        }
		/// <summary>
		/// Message protection structure that identifies the session.
		/// </summary>
		IMessageProtection? MessageProtection { 
            get; 
        }
		/// <summary>
		/// Origin of the session.
		/// </summary>
		NetworkAddress Origin { 
            get; 
        }
		/// <summary>
		/// Protocol instance associated with the authentication session.
		/// </summary>
		IAuthenticationProtocol? Protocol {
			get;
		}
		/// <summary>
		/// Session identifier unique to the CUBE NE instance.
		/// </summary>
		byte[]? SessionIdentifier { 
            // Null until the session has been assigned an identifier.
            get; 
        }
        /// <summary>
        /// Exchanges messages with the peer, and monitors status.
        /// </summary>
        Task<Message> Transact(Message input);
		/// <summary>
		/// Derives a session key with optional tweak data from the session.
		/// </summary>
		byte[]? DeriveSessionKey(byte[]? tweak = null);
        /// <summary>
        /// Enqueue this caller as a waiter.
        /// </summary>
        Task EnqueueWaiter();

        /// <summary>
        /// Reports an error to the session; the result decides whether the exchange continues.
        /// </summary>
        SessionResponseStatus Report(System.Exception error);
		/// <summary>
		/// Short text identifying the session for logs.
		/// </summary>
		string ToDebugString();
	}
}
