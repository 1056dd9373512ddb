using Common;
using Security.P4363.Serialization;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Security.P4363.Abstract {
    
    /// <summary>
    /// This class provides an abstract reference implementation of the
    /// <seealso cref="IDatabaseProtectionService"/> specification.
    /// </summary>
    public abstract class ProtectionService : IDatabaseProtectionService {
        
        /// <summary>
        /// The assumed size of the symmetric key for application of
        /// advanced encryption standard (AES);
        /// </summary>
        public const int KeyLength = 32;

        /// <summary>
        /// The size of the block for advanced encryption standard (AES).
        /// </summary>
        public const int BlockSize = 16;

        /// <summary>
        /// Credentials are keyed by the normalized (trimmed, uppercased) key identifier, and every
        /// access in this class goes through SyncRoot.
        /// </summary>
        private readonly Dictionary<string, ICredential> _credentials;

        /// <summary>
        /// Gets a snapshot of the current credential set supported by
        /// this service.
        /// </summary>
        public IEnumerable<ICredential> Credentials
            => GetCredentials();

        /// <summary>
        /// Gets a reference to the synchronization root of this object.
        /// </summary>
        protected object SyncRoot { get; }

        /// <summary>
        /// Constructs a new instance of this abstract protection service base
        /// class.
        /// </summary>
        public ProtectionService() {
            SyncRoot = new object();
            _credentials = new Dictionary<string, ICredential>();
        }

        /// <summary>
        /// Gets a value indicating whether this service is in verbose tracing
        /// mode.
        /// </summary>
        protected virtual bool ShowVerbose
            => ClassTrace.IsTraceEnabled(GetType());

        /// <summary>
        /// Invoke this method to submit a trace log message on the
        /// condition argument, the log message severity, the trace
        /// message and any formatting data.
        /// </summary>
        /// <param name="condition">
        /// The condition is a boolean value indicating if the log
        /// message should be emitted.
        /// </param>
        /// <param name="severity">
        /// The severity of the log message.
        /// </param>
        /// <param name="message">
        /// The message is the message format string.
        /// </param>
        /// <param name="data">
        /// The data are format parameters (if any) to associate with the
        /// message.
        /// </param>
        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data) {
            // Callers build the message and its arguments, including any HexDump, before this
            // check, so a false condition skips only the submission and not that formatting cost.
            if (condition) {
                Log.Create(severity)
                    .WithHeader(@"[{0,-30}] {1}", this, message)
                    .WithData(data)
                    .Submit();
            }
        }

        /// <summary>
        /// Invoke this method to submit a log message with default severity
        /// with the specified condition and data, and a formattable message.
        /// </summary>
        /// <param name="condition">
        /// The condition is a boolean value to control emissions from this
        /// log.
        /// </param>
        /// <param name="message">
        /// The message is a standard log message format specification.
        /// </param>
        /// <param name="data">
        /// The data are format parameters as needed for the formattable
        /// message.
        /// </param>
        protected void Trace(bool condition, string message, params object[] data) {
            if (condition) {
                Trace(true, LogSeverity.Debug, message, data);
            }
        }

        /// <summary>
        /// Emit a warning message on the specified condition and formattable
        /// message.
        /// </summary>
        /// <param name="condition">
        /// The condition is a <seealso cref="bool"/> value to control
        /// emissions from this log.
        /// </param>
        /// <param name="message">
        /// The message is a standard log message format specification.
        /// </param>
        /// <param name="data">
        /// The data are format parameters as needed for the formattable
        /// message.
        /// </param>
        protected void Warning(bool condition, string message, params object[] data) {
            if (condition) {
                Trace(true, LogSeverity.Warning, message, data);
            }
        }
        
        /// <summary>
        /// Invoke this method to create a new protected key object.
        /// </summary>
        /// <returns>
        /// Returns an instance of the <seealso cref="IDatabaseKeyHandle"/> referencing
        /// the encryption table key.  This implementation calls the
        /// <seealso cref="RandomNumberGenerator"/> to create the key (a buffer
        /// of 32 bytes - or 256 bits).
        /// </returns>
        public IDatabaseKeyHandle CreateKey() {
            // The key is 32 fresh random bytes (AES-256) and does not pass through LoadKey's
            // length check.
            IDatabaseKeyHandle retval = new KeyObject(CreateRandom(KeyLength));
            Trace(ShowVerbose, $@"M4247-12: [{retval}] created.");
            return retval;
        }

        /// <summary>
        /// Invoke this method to create a new database protection key object
        /// from the specified key material.
        /// </summary>
        /// <param name="keymaterial">
        /// The keymaterial argument is a buffer of bytes that represent within
        /// the target implementation of a database protection key.
        /// </param>
        /// <returns>
        /// Returns an instance of the <seealso cref="IDatabaseKeyHandle"/>
        /// representing the encryption key (memory).
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Thrown if the length of the encrytion key does not match the
        /// assumed encryption key length.
        /// </exception>
        public IDatabaseKeyHandle LoadKey(byte[] keymaterial) {
            // Only exactly 32 bytes are accepted, so 16- or 24-byte AES keys are rejected as well.
            // A null array fails on Length before the comparison.
            if (!(keymaterial.Length == KeyLength)) {
                throw new ArgumentException(
                    $@"E4249-13: key length must be {KeyLength}.");

            }

            // The array is wrapped without copying, so the caller must not modify it afterwards.
            IDatabaseKeyHandle retval = new KeyObject(keymaterial);
            Trace(ShowVerbose, $@"M4249-12: [{retval}] loaded.");
            return retval;
        }

        /// <summary>
        /// Invoke this method to generate a cryptogram value for the specified
        /// authentication table key based on a named credential.
        /// </summary>
        /// <param name="handle">
        /// The handle is a reference to the database protection key to encode.
        /// </param>
        /// <param name="keyid">
        /// The keyid is a pointer to the Sqlite Extensions administration table
        /// in the target database.
        /// </param>
        /// <returns>
        /// Returns a reference to the encrypted key material.</returns>
        public byte[] GenerateKeyCryptogram(IDatabaseKeyHandle handle, string keyid) {
            byte[] retval = null;

            // Normalizing first makes the lookup ignore letter case and surrounding whitespace.
            keyid = ValidateKeyIdentifier(keyid);
            lock (SyncRoot) {
                // Lookup and export both run under the lock, so a concurrent RemoveCredential
                // cannot unbind the credential partway through. Any key derivation the credential
                // performs on first use also holds the lock and blocks other callers.
                if (_credentials.TryGetValue(keyid, out var c)) {
                    // True when the credential's own identifier normalizes to "*" or to keyid.
                    if (IsApplicableCredential(c, keyid)) {
                        retval = c.ExportEncryptionKey(handle);
                        Trace(ShowVerbose, $@"M4247-14: [{handle}] generate key cryptogram for {keyid.Quote()}:", HexDump.Convert(retval, BlockSize));
                    }
                }
            }

            // A null result covers three cases: an unknown keyid, a credential that does not
            // apply, or an export that returned null. All three raise the same ArgumentException.
            if (retval is null) {
                throw new ArgumentException(
                    $@"E4247-13: key identifier {keyid.Quote()} was not supported.");
            }

            return retval;
        }

        /// <summary>
        /// Invoke this method to open a key cryptogram stored in an
        /// extension table in the target database.
        /// </summary>
        /// <param name="keyid">
        /// The keyid is a reference to the key cryptogram.
        /// </param>
        /// <param name="cryptogram">
        /// The cryptogram is the encrypted key material.
        /// </param>
        /// <returns>
        /// Returns a database protection key handle to access the database protection
        /// table.
        /// </returns>
        public IDatabaseKeyHandle OpenKeyCryptogram(string keyid, byte[] cryptogram) {
            // Unlike GenerateKeyCryptogram, an unknown or non-applicable keyid returns null
            // instead of throwing, so callers must check the result. Exceptions from
            // ImportEncryptionKey still propagate.
            IDatabaseKeyHandle retval = null;

            keyid = ValidateKeyIdentifier(keyid);
            lock (SyncRoot) {
                if (_credentials.TryGetValue(keyid, out var c)) {
                    if (IsApplicableCredential(c, keyid)) {
                        retval = c.ImportEncryptionKey(cryptogram);
                        Trace(ShowVerbose, $@"M4247-14: [{retval}] key imported via {keyid.Quote()}.");
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Invoke this method to create and return a specific length array of bytes
        /// containing random values.
        /// </summary>
        /// <param name="length">
        /// The length is a buffer length (in bytes).
        /// </param>
        /// <returns>
        /// Returns an array of bytes with buffer length containing random
        /// unpredictable values.
        /// </returns>
        public byte[] CreateRandom(int length) {
            // A length of 0 yields an empty array, and a negative length throws OverflowException
            // at allocation.
            var retval = new byte[length];
            RandomNumberGenerator.Create()
                .GetBytes(retval);
            return retval;
        }

        /// <summary>
        /// This method performs an operation to encipher the specified plaintext buffer
        /// with a random initialization vector.  The vector is prefixed to the resulting
        /// cipher text.
        /// </summary>
        /// <param name="handle">
        /// The handle argument is the protection key table to use will setting up the
        /// encryption cipher.
        /// </param>
        /// <param name="plaintext">
        /// The plaintext is any buffer of bytes.  A null buffer will result in an
        /// initialization vector with no data appended.
        /// </param>
        /// <returns>
        /// Returns a reference to the ciphertext.
        /// </returns>
        public byte[] Protect(IDatabaseKeyHandle handle, byte[] plaintext) {
            // Each call draws a new IV, so encrypting the same plaintext twice gives different
            // output.
            var iv = CreateRandom(BlockSize);
            byte[] retval;
            using (var ic = handle.CreateEncryptor(iv))
            using (var op = new MemoryStream()) {
                // The IV is written in clear ahead of the encrypted bytes. UnProtect expects it to
                // occupy exactly the first BlockSize bytes.
                op.Write(iv);
                // With null plaintext no CryptoStream is created, so the result is just the
                // 16-byte IV. An empty array instead yields 32 bytes: the IV plus one full PKCS7
                // padding block.
                if (plaintext != null) {
                    // Disposing the CryptoStream writes the final padded block, so it must close
                    // before ToArray. It also closes op, but MemoryStream.ToArray still works
                    // after close. For example, 33 plaintext bytes pad to 48, giving 64 bytes in
                    // total.
                    using (var cs = new CryptoStream(op, ic, CryptoStreamMode.Write)) {
                        cs.Write(plaintext);
                    }
                }

                Trace(ShowVerbose, $@"M4248-08: [{handle}] {plaintext?.Length ?? 0} bytes enciphered.");
                retval = op.ToArray();
            }
            return retval;
        }

        /// <summary>
        /// This method performs an operation to decipher the specified ciphertext buffer
        /// with a known random initialization vector.  The binary buffer contains the
        /// initialization vector in the first block, and the remaining portion of the
        /// buffer contains the ciphertext to decipher.
        /// </summary>
        /// <param name="handle">
        /// The handle argument is the protection key table to use will setting up the
        /// decryption cipher.
        /// </param>
        /// <param name="ciphertext">
        /// The ciphertext is any buffer of bytes.  The length of the buffer must be
        /// equal or greater than the assumed size of the initialization vector.  After
        /// removing this vector the remaining buffer may be of arbitrary length.  The
        /// initialization vector is assumed to be the first block in the initial cipher
        /// text buffer.
        /// </param>
        /// <returns>
        /// Returns a reference to the plaintext.
        /// </returns>
        public byte[] UnProtect(IDatabaseKeyHandle handle, byte[] ciphertext) {
            byte[] iv, retval;
            using (var op = new MemoryStream())
            using (var ms = new MemoryStream()) {
                ms.Write(ciphertext);
                // Position must return to 0 after Write, or the IV read would start at the end of
                // the stream.
                ms.Position = 0;
                // This consumes the first 16 bytes as the IV, and the decryptor reads everything
                // after them. The layout must match Protect.
                iv = ms.ReadBuffer(BlockSize);

                using (var ic = handle.CreateDecryptor(iv))
                using (var cs = new CryptoStream(ms, ic, CryptoStreamMode.Read)) {
                    // PKCS7 padding is checked and stripped at the end of the stream. A wrong key
                    // or altered data can surface here as a CryptographicException.
                    cs.CopyTo(op);
                }

                retval = op.ToArray();
            }

            Trace(ShowVerbose, $@"M4247-15: [{handle}] {retval.Length} bytes deciphered.");
            return retval;
        }


        /// <summary>
        /// Invoke this method to add a credential to the service.  This
        /// method will not add the same credential twice.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to a credential to add to the protection
        /// service.
        /// </param>
        /// <exception cref="ArgumentException">
        /// Thrown if the credential protection method is unknown.
        /// </exception>
        public void AddCredential(ICredential argument) {
            // Because the identifier is normalized, " abc" and "ABC" count as the same credential.
            var keyid = ValidateKeyIdentifier(argument.KeyIdentifier);
            lock (SyncRoot) {
                // A second credential with an identifier already present is ignored without error.
                // The first one stays registered and the newcomer stays unbound.
                if (!_credentials.TryGetValue(keyid, out var c)) {
                    _credentials.Add(keyid, argument);
                    Trace(ShowVerbose,
                        $@"M4281-03: credential {keyid} added [{argument}].");
                    // The binding is set only on actual insertion. A PasswordCredential cannot
                    // derive or use its key until this has happened.
                    if (argument is Abstract.ICredentialToService bond) {
                        bond.Service = this;
                    }
                }
            }
        }

        /// <summary>
        /// Invoke this method to remove a credential from the service.  This
        /// method will ignore any credential that is not presently registered
        /// with this service.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to the credential.
        /// </param>
        public void RemoveCredential(ICredential argument) {
            var keyid = ValidateKeyIdentifier(argument.KeyIdentifier);
            lock (SyncRoot) {
                // Removal is by identifier. Whichever credential is registered under it is removed
                // and unbound, even if it is a different object from argument.
                if (_credentials.TryGetValue(keyid, out var c)) {
                    _credentials.Remove(keyid);
                    if (c is Abstract.ICredentialToService bond) {
                        bond.Service = null;
                    }
                }
            }
        }

        /// <summary>
        /// Invoke this method to lookup a credential by it's key identifier
        /// (kid).
        /// </summary>
        /// <param name="keyid">
        /// The keyid is a reference to the credential key identifier, or
        /// kid value.
        /// </param>
        /// <returns>
        /// Returns the credential associated with the keyid.  A null value
        /// is returned if the keyid is unknown to the service.
        /// </returns>
        public ICredential LookupCredential(string keyid) {
            keyid = ValidateKeyIdentifier(keyid);
            ICredential retval;
            lock (SyncRoot) {
                // On a miss, TryGetValue leaves retval null.
                _credentials.TryGetValue(keyid, out retval);
            }
            return retval;
        }

        /// <summary>
        /// Determine if the <paramref name="c"/> credential applies to the
        /// target key identifier (kid).
        /// </summary>
        /// <param name="c">
        /// The credential to evaluate.
        /// </param>
        /// <param name="keyid">
        /// The keyid is a reference to the key identifier to evaluation the
        /// credential against.
        /// </param>
        /// <returns>
        /// Returns a boolean value indicating if the credential may apply for
        /// the key identifier.
        /// </returns>
        private bool IsApplicableCredential(ICredential c, string keyid) {
            bool retval;

            // The stored credential's identifier is normalized again, so one that now fails
            // validation throws here instead of returning false.
            var x = ValidateKeyIdentifier(c.KeyIdentifier);
            // "*" acts as a wildcard that matches any requested keyid.
            if ("*" == x) {
                retval = true;
            }
            else if (keyid == x) {
                retval = true;
            }
            else {
                retval = false;
            }

            return retval;
        }

        /// <summary>
        /// Invoke this method to validate the specified key identifier.
        /// This methodc conforms a standard base-32 encoding specification
        /// with grouping.  The argument is trimmed and uses uppercase
        /// encoding.
        /// </summary>
        /// <param name="argument">
        /// The argument to validate.
        /// </param>
        /// <returns>
        /// Returns the argument, conformed for use with database services.
        /// </returns>
        /// <exception cref="ArgumentException">
        /// Throws an exception if the input argument argument is null or empty.
        /// </exception>
        private string ValidateKeyIdentifier(string argument) {
            // Null, empty and whitespace-only identifiers are rejected before any decoding.
            if (string.IsNullOrWhiteSpace(argument)) {
                throw new ArgumentException(@"E4281-02: key-identifier required.");
            }

            if (!Base32Encoding.TryGetBytes(argument, out var memo) &&
                    !(20 == memo.Length)) {
                throw new ArgumentException(@"E5258-18: key-identifier malformed.");
            }

            // This normalized form is the one used as the dictionary key and in log messages.
            argument = argument.Trim().ToUpper();

            return argument;
        }

        /// <summary>
        /// Gets a snapshot list of the current credential set.
        /// </summary>
        /// <returns>
        /// Returns an enumeration of credentials maintained by this service.
        /// </returns>
        private IEnumerable<ICredential> GetCredentials() {
            lock (SyncRoot) {
                // The copy is taken under the lock, so callers can enumerate without holding it
                // and do not see later changes.
                return _credentials.Values.ToList();
            }
        }

        /// <summary>
        /// This class provides a database protection key handle base class based on
        /// an externally referenced byte array.
        /// </summary>
        protected class KeyObject : IDatabaseKeyHandle, IDatabaseKeyHandleExport {
            
            /// <summary>
            /// The counter is shared by all instances, and Interlocked keeps ids unique across
            /// threads. Ids only appear in ToString for tracing.
            /// </summary>
            private static int _seed;

            /// <summary>
            /// The key id;
            /// </summary>
            private int _id;

            /// <summary>
            /// Gets a string value representing the checksum of the key.
            /// </summary>
            public string Checksum => _checksum.Value;

            private readonly byte[] _keymaterial;
            private readonly Lazy<string> _checksum;
            private readonly Aes _aes;

            /// <summary>
            /// Constructs a new instance of this database protection key base
            /// class.
            /// </summary>
            /// <param name="keymaterial">
            /// The keymaterial is a reference to the external buffer.
            /// </param>
            public KeyObject(byte[] keymaterial) {
                _id = Interlocked.Increment(ref _seed);
                // The array is held by reference and GetKeyMaterial hands out this same array.
                // Changing its contents changes the key for later encryptors, while an already
                // computed checksum keeps its old value.
                _keymaterial = keymaterial;
                // The SHA-256 checksum is computed on first use, so log lines show a digest of the
                // key and not the key itself.
                _checksum = new Lazy<string>(
                    () => _keymaterial.ToSHA256().To7String());

                // CBC with PKCS7 must match on both sides. Key and IV are passed on every call, so
                // the key this Aes instance generates for itself is never used.
                _aes = Aes.Create();
                _aes.Mode = CipherMode.CBC;
                _aes.Padding = PaddingMode.PKCS7;
            }

            /// <summary>
            /// Provide a string representation of the key object showing it's
            /// type name and checksum of the actual key material.
            /// </summary>
            /// <returns>
            /// A string object for the class type and checksum.
            /// </returns>
            public override string ToString() {
                // Produces output such as "KeyObject(3, <checksum>)". GetType reports the runtime
                // type, so a subclass shows its own name.
                return GetType().Name + $@"({_id}, {Checksum})";
            }

            /// <summary>
            /// Invoke this method to get a reference to the actual protection
            /// key material.
            /// </summary>
            /// <returns>
            /// Returns a protection key material interface.
            /// </returns>
            public ProtectionKeyMaterial GetKeyMaterial() {
                return new ProtectionKeyMaterial() {
                    EncryptionKey = _keymaterial
                };
            }

            /// <summary>
            /// Create an encryption engine using the underlying key material.
            /// </summary>
            /// <param name="iv">
            /// The buffer of bytes to use as an initialization vector.
            /// </param>
            /// <returns>
            /// Returns a cipher transformation object.
            /// </returns>
            public ICryptoTransform CreateEncryptor(byte[] iv)
                => _aes.CreateEncryptor(_keymaterial, iv);

            /// <summary>
            /// Create a decryption engine using the underlying key material.
            /// </summary>
            /// <param name="iv">
            /// The buffer of bytes to use as an initialization vector.
            /// </param>
            /// <returns>
            /// Returns a cipher transformation object.
            /// </returns>
            public ICryptoTransform CreateDecryptor(byte[] iv)
                => _aes.CreateDecryptor(_keymaterial, iv);
        } /* protected class KeyObject */

    } /* public abstract class ProtectionService */
} /* namespace Security.P4363.Abstract */
