/*
 * Turns a password into key material two ways: a digest computed once in the constructor and
 * returned by GetSymmetricKey, and per-tweak keys produced by Rfc2898Service for protocol and
 * stream protections. Each factory method selects a protection for kind, then keys it with exactly
 * that protection's KeyLength bytes.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using Common;
using Security.Interfaces;
using Security.Interfaces.Protection;
using Security.Protection;
using Security.Exceptions;

namespace Security.Methods.Passwords
{



    public class PlainTextPasswordDerivedKey : IEncryptionKeyData, IProtectionFactory
    {
        private byte[] _keymaterial;
        private string _password;


        public PlainTextPasswordDerivedKey(string password)
        {
            _password = password;
            _keymaterial = password.ToSHA256();
        }


        public byte[] GetSymmetricKey()
        {
            return _keymaterial;
        }


        // this is a narrow implementation -- but supports use
        // with the streaming objects.


        public ISecurityProtocolProtection CreateProtocolProtection(object tweak, object kind)
        {
            var p = ProtectionFactory.SelectProtocolProtection(kind);
            p.SetKey(DeriveKey(tweak, p.KeyLength));
            return p;
        }



        public ISecurityStreamProtection CreateStreamProtection(object tweak, object kind)
        {
            var p = ProtectionFactory.SelectStreamProtection(kind);
            p.SetKey(DeriveKey(tweak, p.KeyLength));
            return p;
        }


        /// <summary>
        /// A null tweak becomes eight zero bytes with a warning, so all such callers get one key
        /// per password and length; any tweak other than a byte array throws ArgumentException.
        /// </summary>
        private byte[] DeriveKey(object tweak, int keylength)
        {
            if (tweak == null)
            {
                tweak = new byte[] { 0, 0, 0, 0, 0, 0, 0, 0 };
                Log.Warning("[PlainTextPasswordDerivedKey] using default tweak.");
            }


            if (tweak is byte[] t)
            {
                var ds = new Security.Protection.Rfc2898Service();
                var k = ds.DeriveBytes(_password, t);
                return k.GetBytes(keylength);
            }
            else
                throw new ArgumentException();
        }
    }




}
