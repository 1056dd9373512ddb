using System;
using System.Diagnostics;
using System.Linq.Expressions;
using System.Xml.Serialization;
using QUASADEX.Attributes;
using QUASADEX.Commands.Session;
using QUASADEX.Commands.Trust;
using QUASADEX.Exceptions;
using Common;
using Common.Logging;
using Common.Xml;
using System.Linq;
using QUASADEX.Commands;
using QUASADEX.Commands.Content.Specifiers;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Language;
using QUASADEX.Commands.Security;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Factory;
using QUASADEX.StereoTypes;
using QUASADEX.StereoTypes.Trust;
using QUASADEX.Trust;
using QUASADEX.Trust.Statements;
using Security;
using Security.Interfaces;
using Security.Serialization;
using Convert = System.Convert;

namespace QUASADEX.Security
{
    /// <summary>
    /// Holds one ephemeral secret key for a principal. The key is either created here or loaded
    /// from a cryptogram, exactly once, and Duplicate then encrypts it again for each recipient.
    /// </summary>
    [HtmlConverter("EncryptionResultToHtmlConverter")]
    public class EncryptionKeyContext : IEncryptionKeyContext

    {
        private enum State
        {
            /// <summary>
            /// No key yet. This is the only state in which Create or Load is allowed.
            /// </summary>
            empty = 0,

            /// <summary>
            /// Encryption key has just been created, and since it is only configured for publication
            /// then it can be viewed as publicly available.
            /// </summary>
            justcreated = 1,

            /// <summary>
            /// Encryption key has been loaded, typically from a secure cryptogram, and has not been
            /// configured for publication. Since there is no way for a third party to prove that it is
            /// indeed the owner they must only be communicated back using a cryptogram.
            /// </summary>
            loaded = 2
        }

        /// <summary>
        /// Execuction context and keystore collection from which the ephemeral context has been acquired.
        /// </summary>
        private readonly ISecurityPrincipal _principal;
        /// <summary>
        /// Secret-key service resolved once from the principal at construction.
        /// </summary>
        private readonly global::Security.Interfaces.KeyStores.IKeyStoreSecret _kss;
        private readonly IExecutionTarget _target;

        private State _state;

        /// <summary>
        /// Private ephemeral key that is secret to the holder and will only be published in an 
        /// encrypted cryptogram for specific target recipients.
        /// </summary>
        private Key _secretkey;

        private byte[] _keycheck;

        public ISecurityPrincipal Owner => _principal;
        /// <summary>
        /// True after Create or after a successful Load. A Load that returns false leaves the
        /// context empty, so it can be tried again.
        /// </summary>
        public bool IsLoaded => _state != State.empty;


        /// <summary>
        /// Derived from the key by CalculateKeyCheck and always assigned together with the key in
        /// AssignSecretKey.
        /// </summary>
        public byte[] KeyCheck => _keycheck;

        public Key Secret => _secretkey;
        /// <summary>
        /// Null until a key is assigned.
        /// </summary>
        public string SecretKeyID => (_secretkey == null) ? null : _secretkey.ID.ToBase32();


        public EncryptionKeyContext(IPrincipalHandle principal)
        {
            // Checked first, because _principal.GetService below would otherwise throw
            // NullReferenceException.
            if (principal == null)
                throw new ArgumentException("E2322-29: principal handle required for [" + this + "].");
            _principal = principal;
            _kss = _principal.GetService<global::Security.Interfaces.KeyStores.IKeyStoreSecret>();
            _target = principal.Target;
        }


        public override string ToString()
        {
            // _keycheck is read only when a key is assigned; it is still null in the empty state.
            return GetType().Name + "(" + ((_state == State.empty) ? "empty" : _keycheck.To7String()) + ")";
        }

        [Conditional("VERBOSE")]
        private void Trace(string format, params object[] args)
        {
            Log.Debug("[" + this + "] " + format, args);
        }


        public void Create()
        {
            if (_state != State.empty)
            {
                throw new InvalidOperationException("key has already been loaded");
            }

            // Create and Load both refuse to run twice, so an assigned key is never silently
            // replaced.
            AssignSecretKey(_kss.CreateEphemeral(), State.justcreated);
        }


        /// <summary>
        /// Load a message or encryption key from a cryptogram, or using deserializers for source content it is
        /// also possible to construct an encryption key using encapsulated objects.
        /// </summary>
        /// <param name="cryptogram">Encryption key information which will be interpreted and loaded.</param>
        /// <returns>An encryption key and informaiton to help trasnsfer symmetric key information.</returns>
        /// <remakrs>A cryptogram contains typically binary data for the body of the cryptogram, with an explicit content type.
        /// However, both binary content and content-type be omitted, and derived from other fields, such as the public-key of the
        /// sender. It's also possible to deserialize specific binary content types as well as encapsulated xml content specifiers.</remakrs>
        public bool Load(EncryptionCryptogram cryptogram)
        {
            if (_state != State.empty)
            {
                throw new InvalidOperationException("E2967-07: key has already been loaded");
            }

            // The loop unwraps obj one step per pass. Bytes become a specifier using the content
            // type, and a KeyExchange1675 specifier is deserialized. Other content specifiers are
            // converted by the target, and finally a key cryptogram is decrypted.
            object obj = cryptogram.Data;
            object ct = cryptogram.ContentType;

            global::Security.Interfaces.KeyStores.IKeyStoreEncryption kse = Owner.GetService<global::Security.Interfaces.KeyStores.IKeyStoreEncryption>();

            while (true)
            {
                if (obj is byte[])
                {
                    // Raw bytes are usable only with an explicit ContentType. A null content type
                    // and any other type throw with different messages.
                    if (ct is ContentType)
                    {
                        obj = new BinaryContentSpecifier() {Data = (byte[])obj, ContentType = (ContentType) ct};
                    }
                    else
                    {
                        if (ct == null)
                        {
                            throw new ArgumentException("E2967-05: missing content-type for binary content.");
                        }
                        else
                        {
                            throw new ArgumentException("E2967-06: unable to use content-type [" + ct + "].");
                        }
                    }

                    continue;
                }

                if (obj is BinaryContentSpecifier)
                {
                    BinaryContentSpecifier ds = (BinaryContentSpecifier)obj;
                    // Only the KeyExchange1675 format is understood for binary content. Other
                    // content types are rejected here rather than passed on to the target's
                    // converter.
                    if (ds.ContentType is KeyExchange1675ContentType)
                    {
                        KeyExchange1675Serializer ser = new KeyExchange1675Serializer();

                        obj = ser.Deserialize(ds.Data);
                    }
                    else
                    {
                        throw new ControllerArgumentException(this, "E2967-09: format [" + ds.ContentType + "] is not supported.");
                    }

                    continue;
                }

                if (obj is ContentSpecifier)
                {
                    // If the conversion yields bytes or another specifier, the loop keeps
                    // unwrapping. A result of no known type throws at the end of the loop.
                    obj = _target.Execute(new ConvertToObjectCommand() { Argument = obj });
                    continue;
                }

                if (obj is KeyEncryptionCryptogramInformation)
                {
                    KeyEncryptionCryptogramInformation k2 = (KeyEncryptionCryptogramInformation) obj;
                    // A null key means decryption failed for this owner. Load then returns false
                    // and the state stays empty.
                    Key ek = kse.DecryptKey(Owner.GetPublicKey(), k2.C1, k2.C2);
                    if (ek == null)
                    {
                        return false;
                    }

                    // The key check is optional. When it is present, a mismatch with the check
                    // derived from the decrypted key rejects the cryptogram.
                    if (null != k2.Q)
                    {
                        byte[] c = CalculateKeyCheck(ek);
                        if (!new ByteArrayComparer().Equals(c, k2.Q))
                        {
                            return false;
                        }
                    }

                    AssignSecretKey(ek, State.loaded);
                    return true;
                }

                if (obj is IKeyCryptogram)
                {
                    IKeyCryptogram kr = (IKeyCryptogram)obj;
                    Key ek = kse.DecryptKey(Owner.GetPublicKey(), kr.ParameterR, kr.ParameterC);
                    if (ek == null)
                    {
                        return false;
                    }
                    // Same comparison as above, made only when the cryptogram carries a key check.
                    byte[] c = CalculateKeyCheck(ek);
                    if (kr.KeyCheck != null)
                    {
                        if (new ByteArrayComparer().Compare(c, kr.KeyCheck) != 0)
                        {
                            return false;
                        }
                    }

                    AssignSecretKey(ek, State.loaded);
                    return true;
                }

                throw new ControllerArgumentException(this, "E2338-17: unable to extract encryption key from [" + obj + "].");
            }
        }


        /// <summary>
        /// Creates a new cryptogram containing this key that is encrypted for a specific recipient.
        /// This should typically be used with [KeyStoreProtection.Protect] so that the random/ephemeral
        /// nature of the key is not lost.
        /// </summary>
        /// <param name="recipient">The person, process or program to whom to publish this secret key. If unset then
        /// the current [Owner] of the cryptogram is used.</param>
        /// <param name="format">The cryptogram format in which this secret key can be encoded.</param>
        /// <returns>A cryptogram with consumable key information.</returns>
        public EncryptionCryptogram Duplicate(ISecurityPrincipal recipient, object format)
        {
            if (_state == State.empty)
            {
                throw new InvalidOperationException("E2967-08: key has not been loaded");
            }

            // A null recipient encrypts the key for the owner itself.
            recipient = recipient ?? _principal;
            

            // Only a KeyExchange1675ContentType instance selects the binary form. Any other
            // format, including null, produces the XML template form.
            if (format is KeyExchange1675ContentType)
            {
                KeyEncryptionCryptogramInformation k;
                BuildKeyEncryptionCryptogramInformation(recipient.GetPublicKey(), out k);

                return new EncryptionCryptogram()
                           {
                               Data = new KeyExchange1675Serializer().Serialize(k), 
                               ContentType = new KeyExchange1675ContentType(),
                               KeyCheck = KeyCheck
                           };
            }
            else
            {
                return BuildCryptogram(recipient.GetPublicKey());
            }
        }

        internal StreamEncryptionContext GetStreamEncryption(object typeargunu = null)
        {
            global::Security.Interfaces.KeyStores.IKeyStoreSecret kss = _principal.GetService<global::Security.Interfaces.KeyStores.IKeyStoreSecret>();

            // Same label as GetSymmetricKey, so the stream context and GetSymmetricKey derive the
            // same symmetric key from the same secret.
            byte[] symkey = kss.DeriveSessionKey(_secretkey, "--ecckey".ToUTF8());
            return new Type2StreamEncryptionContext(symkey);
        }

        public byte[] GetSymmetricKey()
        {
            return _kss.DeriveSessionKey(Secret, "--ecckey".ToUTF8());
        }

        /// <summary>
        /// Assign state to this encryption context, this can be used to determine that a key is secret, but the context
        /// has not been assigned a private key to decipher data.
        /// </summary>
        private void SetState(State newstate)
        {
            // Traces only on an actual change; assigning the same state again does nothing.
            if (_state != newstate)
            {
                _state = newstate;
                switch (_state)
                {
                    case State.loaded:
                        Trace("key loaded");
                        break;
                    case State.justcreated:
                        Trace("created new ephemeral key");
                        break;
                }
            }
        }

        private byte[] CalculateKeyCheck(Key key)
        {
            // Uses a label distinct from the session-key derivation, so the check value and the
            // symmetric key are different derivations of the same secret.
            global::Security.Interfaces.KeyStores.IKeyStoreSecret kss = Owner.GetService<global::Security.Interfaces.KeyStores.IKeyStoreSecret>();
            byte[] d = kss.DeriveSessionKey(key, "--check??".ToUTF8());
            return d;
        }

        private EncryptionCryptogram BuildCryptogram(Key recipient)
        {
            EncryptionCryptogram ec = new EncryptionCryptogram();

            // Only a template that implements IXmlSerializable can be returned; any other template
            // throws NotSupportedException below.
            IKeyCryptogramTemplate tpl = ObjectFactory.GetService<IKeyCryptogramTemplate>();

            ec.KeyCheck = CalculateKeyCheck(_secretkey);

            byte[] r, c;
            Owner.GetService<global::Security.Interfaces.KeyStores.IKeyStoreEncryption>().EncryptKey(_secretkey, recipient, out r, out c);
            tpl.ParameterR = r;
            tpl.ParameterC = c;
            tpl.KeyCheck = ec.KeyCheck;

            // assign the content from the serialized cryptogram
            if (tpl is IXmlSerializable)
            {
                ec.Data = new XmlContentSpecifier() { Text = ((IXmlSerializable) tpl).ToXml() };
            }
            else
            {
                throw new NotSupportedException("Error E2073-04: content [" + tpl + "] does not support XML serialization.");
            }

            ec.PublicKey = _secretkey.RawData;

            return ec;
        }

        private void AssignSecretKey(Key key, State snew)
        {
            // The check is computed before the key and state are assigned. If the derivation
            // throws, the context is left as it was.
            _keycheck = CalculateKeyCheck(key);
            _secretkey = key;
            SetState(snew);
        }


        private void BuildKeyEncryptionCryptogramInformation(Key recipientkey, out KeyEncryptionCryptogramInformation result)
        { 
            result = new KeyEncryptionCryptogramInformation();
            
            // Q gets the same check value that KeyCheck and BuildCryptogram use, which Load
            // compares against the decrypted key.
            Owner.GetService<global::Security.Interfaces.KeyStores.IKeyStoreEncryption>().EncryptKey(_secretkey, recipientkey, out result.C1, out result.C2);

            // this is the key-check.
            result.Q = CalculateKeyCheck(_secretkey);
        }
    }
}
