/*
 * Data passed to untrusted-key handlers: event code, certificate, key and self-signed flag.
 * Handled, Reject and AllowTrust record the handler's decision.
 */
using System;
using Security.Interfaces;
namespace Security
{
    public class ValidationEventArgs: EventArgs 
    {
        public ValidationEventCode Code;

        public bool Handled;
        public bool Reject;
        public bool AllowTrust { get; set; }

        public bool IsSelfSigned { get; set; }
        public ICertificate Certificate { get; set; }

        public Key Key { get; set; }
    }
}
