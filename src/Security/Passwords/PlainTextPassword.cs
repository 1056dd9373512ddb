/*
 * Password handle that stores the given string and returns it unchanged from GetPlainText.
 */
using Common;
using Security.Interfaces;
using Security.Interfaces.Passwords;
using System;

namespace Security.Passwords
{
    internal class PlainTextPassword : IPasswordHandle
    {
        /// <summary>
        /// Never assigned here, so it is always null.
        /// </summary>
        public Exception Error { get; }

        private string _plaintext;

        internal PlainTextPassword(string plaintext)
        {
            _plaintext = plaintext;
        }

        public bool ComparePassword(IPasswordKeyHandle password)
        {
            throw new System.NotImplementedException();
        }

        public bool GetPlainText(out string password)
        {
            password = _plaintext;
            // Always reports success, even when the stored value is null.
            return true;
        }
    }
}
