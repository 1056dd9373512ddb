using System;
using System.Security.Cryptography.X509Certificates;
using BRIVOTEC.Network;
using BRIVOTEC.Security.Data;

namespace BRIVOTEC.Security.Abstract
{
	/// <summary>
	/// Defines a symbolic interface to an authentication protocol by which a peer establishes a
	/// mutual authentication relationship within a session.
	/// 
	/// Serves as a contract between the objects operating the protocol, and the actual protocol.
	/// </summary>
	public interface IAuthenticationProtocol
	{
		/// <summary>
		/// Returns whether the session has completed MUTUAL authentication.
		/// </summary>
		bool IsCompleted { 
			// True only after both sides have authenticated each other.
			get; 
		}
		/// <summary>
		/// Whether the session failed, and the exact error that occurred.
		/// </summary>
		Exception? Error {
			// Null unless the protocol has failed.
			get;
		}
		/// <summary>
		/// Returns the identifier of the authentication protocol.
		/// </summary>
		string ProtocolIdentifier {
			get;
		}
		/// <summary>
		/// Returns the peer X509 certificate that was verified by the chain.
		/// </summary>
		X509Certificate2? RemoteCertificate {
			// Null until the peer certificate has been verified.
			get;
		}
		/// <summary>
		/// Returns the peer certificate structure.
		/// </summary>
		CubeNetCertificate? RemoteCredential {
			// Null until the peer credential has been received.
			get;
		}
		/// <summary>
		/// Conducts a single leg of the authentication, returning either a denial, or transmittable challenge
		/// or response.
		/// </summary>
		byte[]? Transact(byte[]? input = null);
        /// <summary>
        /// Derives a session key based on the conditions of the session protocol, in a reproducible way.
        /// </summary>
        byte[]? DeriveSessionKey(byte[]? tweak = null);
    }
}
