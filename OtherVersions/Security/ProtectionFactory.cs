/*
 * Builds protection objects for protocol messages and streams. A selector object picks the cipher
 * implementation, then a key is derived and installed through SetKey before the object is
 * returned. Keys come from three sources: an authentication context that must be ready, a Key
 * turned into a session key by the IKeyStoreSecret service from the injected provider, or a
 * protocol terminal whose "Secret" result is unwrapped and tried again.
 */
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using Security.Methods.Symmetric;
using Security.Protection;
using System;
using Common;
namespace Security
{
    public class ProtectionFactory
    {
        private readonly IServiceProvider _sp;
        public ProtectionFactory(IServiceProvider sp)
        {
            // A null provider is rejected up front, so later GetService calls can use _sp
            // directly.
            _sp = sp ?? throw new ArgumentNullException();
        }
        public ISecurityProtocolProtection CreateDefaultProtection(Key key, object selector = null)
        {
            ISecurityProtocolProtectionSetup protection = SelectProtocolProtection(selector);
            // The session key is derived with a null tweak; CreateProtocolProtection passes its
            // caller's tweak instead.
            var derivedkey = _sp.GetService<IKeyStoreSecret>().DeriveSessionKey(key, null);
            protection.SetKey(derivedkey);
            return protection;
        }
        public ISecurityProtocolProtection CreateProtocolProtection(object argument, object selector = null, byte[] tweak = null)
        {
            ISecurityProtocolProtectionSetup protection = SelectProtocolProtection(selector);
            // Each pass handles one argument shape. A terminal replaces argument with its "Secret"
            // result and loops, so nested terminals unwrap until a context, a Key, or an unusable
            // value is reached.
            while (true)
            {
                // Tested before Key, so an object that is both takes the context path.
                if (argument is IAuthenticationContext2 ac)
                {
                    ValidateAuthenticationContext(ac);
                    protection.SetKey(ac.DeriveKey(tweak));
                    break;
                }
                if (argument is Key key1)
                {
                    var derivedkey = _sp.GetService<IKeyStoreSecret>().DeriveSessionKey(key1, tweak);
                    protection.SetKey(derivedkey);
                    break;
                }
                if (argument is ISecurityProtocolTerminal terminal)
                {
                    argument = terminal.GetResult("Secret");
                    continue;
                }
                // A non-null value of another type, including one a terminal returned, gets
                // E3452-15; null, passed in or returned as the secret, gets E3452-16.
                if (argument != null)
                {
                    throw new ArgumentException($"E3452-15: unable to derive protocol protection from [{argument}].");
                }
                throw new ArgumentException($"E3452-16: protocol protection argument required.");
            }
            return protection;
        }
        public ISecurityStreamProtection CreateStreamProtection(IAuthenticationContext2 ac)
        {
            // Validation runs before selection here, so a null or unready context fails before any
            // cipher object is created.
            ValidateAuthenticationContext(ac);
            ISecurityStreamProtectionSetup protection = SelectStreamProtection();
            protection.SetKey(ac.DeriveKey(null));
            return protection;
        }
        public static ISecurityProtocolProtectionSetup SelectProtocolProtection(object selector = null)
        {
            // Explicit cast: if the selected object lacks the setup interface,
            // InvalidCastException is thrown.
            return (ISecurityProtocolProtectionSetup)CreateFromSelector(selector);
        }
        public static ISecurityStreamProtectionSetup SelectStreamProtection(object selector = null)
        {
            return (ISecurityStreamProtectionSetup)CreateFromSelector(selector);
        }
        /// <param name="key">A session key or a secret generated from a protocol using OutputKind of type Secret</param>
        public ISecurityStreamProtection CreateProtection(object key, object selector = null)
        {
            ISecurityStreamProtectionSetup protection = SelectStreamProtection(selector);
            while (true)
            {
                if (key is Key)
                {
                    protection.SetKey(_sp.GetService<IKeyStoreSecret>().DeriveSessionKey((Key)key, null));
                    break;
                }
                if (key is IEncryptionKeySecret ieks)
                {
                    // The secret object itself is installed as the key, with no session-key
                    // derivation.
                    protection.SetKey(key);
                    break;
                }
                if (key is ISecurityProtocolTerminal)
                {
                    key = ((ISecurityProtocolTerminal)key).GetResult("Secret");
                    continue;
                }
                // Null also ends here because no is-test matches it; the message then shows empty
                // brackets.
                throw new ArgumentException($"E3453-09: protection factory is unable to use [{key}].");
            }
            return protection;
        }
        private static void ValidateAuthenticationContext(IAuthenticationContext2 ac)
        {
            if (ac == null)
            {
                throw new ArgumentNullException(nameof(ac));
            }
            if (!ac.IsReady)
            {
                throw new ArgumentException("authentication context is not ready.");
            }
        }
        private static object CreateFromSelector(object selector)
        {
            // Null selects AES-GCM. Matching uses is, so a subclass of a method type gets the same
            // implementation, and the first matching test wins.
            selector = selector ?? new AesGcmProtectionMethod();
            if (selector is AesCbcHmacSha256ProtectionMethod)
            {
                return new AesCbcHmacSha256Encryption();
            }
            if (selector is AesGcmProtectionMethod)
            {
                return new AesGcmEncryption();
            }
            if (selector is Aes3056ProtectionMethod)
            {
                return new Aes3424Protection();
            }
            throw new NotImplementedException();
        }
    }
}
