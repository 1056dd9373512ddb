/*
 * Builds protection objects and gives them keys. A selector picks the implementation through
 * CreateFromSelector, with AES-GCM when none is given. The key comes from an authentication
 * context, from a Key through the IKeyStoreSecret service, or from an encryption key secret.
 * Protocol terminals are first unwrapped to their "Secret" result and then dispatched again. Each
 * create method selects before it inspects its argument, so an unknown selector fails first.
 */
using Common;
using Security.Interfaces;
using Security.Interfaces.Authentication;
using Security.Interfaces.KeyStores;
using Security.Methods.Symmetric;
using Security.Protection;
using System;

namespace Security
{
    public class ProtectionFactory
    {
        /// <summary>
        /// IKeyStoreSecret is resolved from this provider on each call that derives a session key
        /// from a Key.
        /// </summary>
        private readonly IServiceProvider _sp;

        public ProtectionFactory(IServiceProvider sp)
        {
            _sp = sp ?? throw new ArgumentNullException();
        }

        public ISecurityProtocolProtection CreateDefaultProtection(Key key, object selector = null)
        {
            var protection = SelectProtocolProtection(selector);
            // No tweak is passed here, unlike CreateProtocolProtection.
            var skey = _sp.GetService<IKeyStoreSecret>().DeriveSessionKey(key);

            protection.SetKey(skey);
            return protection;
        }

        /// <summary>
        /// Creates an protocol protection object from an authentication context.
        /// </summary>
        /// <param name="argument">
        /// An authentication context, a key or a protocol terminal.
        /// </param>
        /// <param name="selector">
        /// Optional selector object.
        /// </param>
        /// <param name="tweak">
        /// Optional secret byte array (tweak) applied when deriving the protection session key.
        /// </param>
        /// <returns>
        /// An instance of a security protocol protection object type.
        /// </returns>
        public ISecurityProtocolProtection CreateProtocolProtection(object argument, object selector = null, byte[] tweak = null)
        {
            var protection = SelectProtocolProtection(selector);

            // Loops only to unwrap terminals: a terminal's Secret result is dispatched again, and
            // a terminal returning another terminal is unwrapped once more.
            while (true)
            {
                switch (argument)
                {
                    case IAuthenticationContext2 ac:
                        {
                            ValidateAuthenticationContext(ac);
                            // The same optional tweak is passed to both the context derivation and
                            // the Key derivation.
                            protection.SetKey(ac.DeriveKey(tweak));
                        }
                        return protection;

                    case Key key:
                        {
                            var protectionKey = _sp.GetService<IKeyStoreSecret>().DeriveSessionKey(key, tweak);
                            protection.SetKey(protectionKey);
                        }
                        return protection;

                    case ISecurityProtocolTerminal terminal:
                        argument = terminal.GetResult("Secret");
                        break;

                    // A terminal whose Secret result is null also ends here.
                    case null:
                        throw new ArgumentException("E3452-16: protocol protection argument required.");

                    default:
                        throw new ArgumentException(
                            $"E3452-15: unable to derive protocol protection from [{argument}].");
                }
            }
        }

        public ISecurityStreamProtection CreateStreamProtection(IAuthenticationContext2 ac)
        {
            ValidateAuthenticationContext(ac);

            // No selector is passed, so this always yields the default AES-GCM stream protection.
            var sp = SelectStreamProtection();

            sp.SetKey(ac.DeriveKey());

            return sp;
        }

        public static ISecurityProtocolProtectionSetup SelectProtocolProtection(object selector = null)
        {
            return (ISecurityProtocolProtectionSetup)CreateFromSelector(selector);
        }

        public static ISecurityStreamProtectionSetup SelectStreamProtection(object selector = null)
        {
            return (ISecurityStreamProtectionSetup)CreateFromSelector(selector);
        }

        public ISecurityStreamProtection CreateProtection(object key, object selector = null)
        {
            var protection = SelectStreamProtection(selector);

            while (true)
            {
                // A null key matches no type pattern and ends in the default case.
                switch (key)
                {
                    case Key k:
                        protection.SetKey(_sp.GetService<IKeyStoreSecret>().DeriveSessionKey(k));
                        return protection;

                    // The secret is handed to SetKey as is, with no session-key derivation.
                    case IEncryptionKeySecret secret:
                        protection.SetKey(secret);
                        return protection;

                    case ISecurityProtocolTerminal terminal:
                        // Terminals are unwrapped as in CreateProtocolProtection.
                        key = terminal.GetResult("Secret");
                        break;

                    default:
                        throw new ArgumentException($"E3453-09: protection factory is unable to use [{key}].");
                }
            }
        }

        private static void ValidateAuthenticationContext(IAuthenticationContext2 ac)
        {
            if (ac == null)
            {
                throw new ArgumentNullException(nameof(ac));
            }

            // A context that is not ready is rejected before DeriveKey is called.
            if (!ac.IsReady)
            {
                throw new ArgumentException("authentication context is not ready.");
            }
        }

        private static object CreateFromSelector(object selector)
        {
            // Null selects AES-GCM; selectors are matched by type, not by value.
            selector = selector ?? new AesGcmProtectionMethod();

            if (selector is AesCbcHmacSha256ProtectionMethod)
            {
                return new AesCbcHmacSha256Encryption();
            }
            else if (selector is AesGcmProtectionMethod)
            {
                return new AesGcmEncryption();
            }
            else if (selector is Aes3056ProtectionMethod)
            {
                // An Aes3056ProtectionMethod selector yields the Aes3424Protection implementation.
                return new Aes3424Protection();
            }

            // Reached for any selector type not matched above.
            throw new NotImplementedException();
        }
    }
}
