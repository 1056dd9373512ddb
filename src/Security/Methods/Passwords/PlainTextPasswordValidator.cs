/*
 * Holds the SHA-256 digest of the UTF-8 bytes of the expected password. A credential is accepted
 * when its password bytes hash to the same digest under ByteArrayComparer equality.
 */
using Common;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using System;

namespace Security.Methods.Passwords
{
    
    class PlainTextPasswordValidator : IAuthenticationCredentialValidator
    {
        private byte[] _check;

        public PlainTextPasswordValidator(string password)
        {
            _check = password.ToUTF8().ToSHA256();
        }

        public bool AcceptCredential(object credential)
        {
            var h = ConvertToPasswordKeyHandle(credential);
            var d = h.GetPassword().ToSHA256();
            return new ByteArrayComparer().Equals(_check, d);
        }

        /// <summary>
        /// Only an IPasswordKeyHandle is accepted; any other credential, null included, raises
        /// ArgumentException.
        /// </summary>
        private IPasswordKeyHandle ConvertToPasswordKeyHandle(object credential)
        {
            while (true)
            {
                if (credential is IPasswordKeyHandle h) return h;
                throw new ArgumentException($"[{nameof(PlainTextPasswordValidator)}] unable to accept [{credential}].");
            }
        }
    }
}
