using System;
using System.Security.Cryptography;

using Common;

using Security.Interfaces.Passwords;

namespace Security.P4363 {

    /// <summary>
    /// This class provides a simple credential uses a single plaintext
    /// password to derive an encryption key or unwrap an encryption key.
    /// </summary>
    public class PasswordCredential
        : ICredential,
            Abstract.ICredentialToService {
		/// <summary>
		/// The assumed size of the symmetric key for application of
        /// advanced encryption standard (AES).
		/// </summary>
		public const int KeyLength = 32;

        /// <summary>
        /// Constructs a new instance of this <seealso cref="PasswordCredential"/>
        /// class.
        /// </summary>
        public PasswordCredential() {
            // The salt is the SHA-256 of a fixed string, so instances with the same password
            // derive the same key unless Salt is assigned.
            Salt = "R4249-11_SALT_VALUE".ToSHA256();
            // This creates the first Lazy, so _pdk is never null.
            Invalidate();
        }

        private Lazy<IDatabaseKeyHandle> _pdk;
        private string _password;

        /// <summary>
        /// Gets or sets the value of the password.
        /// </summary>
        public string Password {
            get => _password;
            set => SetPassword(value);
        }

        /// <summary>
        /// Gets or sets an identifier for this credential.  Strictly
        /// speaking, this corresponds to the semantics of a key identifier
        /// (*kid*).
        /// </summary>
        public string KeyIdentifier { get; set; }

        /// <summary>
        /// Gets the value of the parameters associated with the
        /// password credential.
        /// </summary>
        public ICredentialParameters Parameters {
            // Always null for this credential.
            get => null;
        }

        /// <summary>
        /// Gets the value of a representation key created from the
        /// plaintext password.
        /// </summary>
        public IDatabaseKeyHandle PasswordDeriveKey {
            // The first read derives the key, which requires the service binding, so reading it
            // before AddCredential throws.
            get => _pdk.Value;
        }

        /// <summary>
        /// Gets or sets the value of the service binding for this
        /// credential.
        /// </summary>
        IDatabaseProtectionService Abstract.ICredentialToService.Service { get; set; }

        /// <summary>
        /// Gets a reference to the service associated with the credential.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// The service is not bound to the credential.
        /// </exception>
        protected IDatabaseProtectionService Service
            => (this as Abstract.ICredentialToService).Service
                ?? throw new InvalidOperationException(
                    $"E4249-14: credential is not associated with a service.");

        /// <summary>
        /// Gets an identifier for the credential as a 'user-name'.  This
        /// method returns a static constant string.
        /// </summary>
        public string UserName
            => "password-credential";

        /// <summary>
        /// Gets or sets the random salt value used traditional password
        /// based key derivation function.
        /// </summary>
        public byte[] Salt { get; set; }

        /// <summary>
        /// Invoke this method to invalidate the value of the associated
        /// key.
        /// </summary>
        private void Invalidate() {
            // Lazy in its default thread-safe mode runs ValidatePDK at most once and also caches
            // an exception. A failure such as a missing binding therefore repeats on every read
            // until the password is set again.
            _pdk = new Lazy<IDatabaseKeyHandle>(
                ValidatePDK);
        }

        /// <summary>
        /// Validate the value of the key.
        /// </summary>
        /// <returns>
        /// Returns a reference to the derived key.
        /// </returns>
        private IDatabaseKeyHandle ValidatePDK() {
            IDatabaseKeyHandle retval;
            var plaintext = Password.ToUTF8();

            // PBKDF2 runs 10000 iterations of HMAC-SHA1 and returns 32 bytes, matching LoadKey's
            // exact-length check. Changing the salt, the iteration count or the hash makes
            // existing cryptograms unreadable.
            using (var derive = new Rfc2898DeriveBytes(
                                        plaintext, Salt, 10000, HashAlgorithmName.SHA1)) {
                // The key is loaded through whichever service is bound at first read, and it stays
                // cached after a rebinding.
                retval = Service.LoadKey(derive.GetBytes(KeyLength));
            }

            return retval;
        }

        /// <summary>
        /// Encode the specified encryption key.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to the target encryption key.
        /// </param>
        /// <returns>
        /// Returns the ciphertext.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Returned if encoding is not support for the specified keytype.
        /// </exception>
        public byte[] ExportEncryptionKey(IDatabaseKeyHandle argument) {
            byte[] retval, plaintext;

            // Only handles that expose their raw material can be exported. Any other handle raises
            // NotSupportedException instead of returning null.
            if ((argument is IDatabaseKeyHandleExport export) &&
                (export.GetKeyMaterial() is ProtectionKeyMaterial material)) {
                plaintext = Serialization.ProtectionKeySerializer
                                .SerializeKeyMaterial(material);
                // A 32-byte key serializes to 34 bytes, which pad to 48; with the 16-byte IV the
                // cryptogram is 64 bytes.
                retval = Service.Protect(PasswordDeriveKey, plaintext);
            }
            else {
                throw new NotSupportedException(
                    $@"E4249-10: [{argument}] did not support extraction.");
            }

            return retval;
        }

        /// <summary>
        /// Decode the ciphertext and present a derived encryption key.
        /// </summary>
        /// <param name="cryptogram">
        /// The cryptogram is the value to import.
        /// </param>
        /// <returns>
        /// Returns an instance of the <seealso cref="IDatabaseKeyHandle"/>
        /// representing the derived encryption key.
        /// </returns>
        public IDatabaseKeyHandle ImportEncryptionKey(byte[] cryptogram) {
            var plaintext = Service.UnProtect(PasswordDeriveKey, cryptogram);
            IDatabaseKeyHandle retval;
            var keymaterial = Serialization.ProtectionKeySerializer.DeserializeKeyMaterial(plaintext);

            // LoadKey rejects any decoded key that is not exactly 32 bytes.
            retval = Service.LoadKey(keymaterial.EncryptionKey);
            return retval;
        }

        /// <summary>
        /// Sets the value on the current password and invalidates the
        /// associated key.
        /// </summary>
        /// <param name="password">
        /// The new value of the password.
        /// </param>
        private void SetPassword(string password) {
            _password = password;
            // Changing the password discards the cached key. Cryptograms made under the old
            // password need that password to open.
            Invalidate();
        }

    } /* public class PasswordCredential */

} /* namespace Security.P4363 */
