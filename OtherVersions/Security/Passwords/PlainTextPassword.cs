/*
 * Holds a password string exactly as given and hands it back from GetPlainText, which always
 * returns true; Error is read-only.
 */
using System;
using Security.Interfaces.Passwords;

namespace Security.Passwords {
    internal partial class PlainTextPassword : IPasswordHandle
	{
        private string _plaintext;

        internal PlainTextPassword(string plaintext) {
            _plaintext = plaintext;
        }

        public Exception Error { get; }

        public bool GetPlainText(out string password) {
            password = _plaintext;
            return true;
        }
    }
}
