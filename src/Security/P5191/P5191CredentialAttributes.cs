/*
 * Holds the network name, UTC timestamp and verifier attached to a credential.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.Versioning;

namespace Security.P5191
{
	public class P5191CredentialAttributes
	{
		public DateTime Timestamp;
		public string? NetworkName;
		public byte[]? Verifier;

		public P5191CredentialAttributes() { }
	}
}
