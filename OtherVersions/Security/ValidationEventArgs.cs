/*
 * Event data for certificate validation: certificate, key and code, plus settable Handled, Reject
 * and AllowTrust flags.
 */
using System;
using Security.Interfaces;
namespace Security
{
	public class ValidationEventArgs : EventArgs
	{
		public ICertificate Certificate { get; set; }
		public ValidationEventCode Code;
		public Key Key { get; set; }
		public bool Handled;
		public bool AllowTrust { get; set; }
		public bool IsSelfSigned { get; set; }
		public bool Reject;
	}
}
