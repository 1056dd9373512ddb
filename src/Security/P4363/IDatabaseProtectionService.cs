using Security.P4363;
using System.Collections.Generic;
using System.Linq;

namespace Security.P4363 {
    /// <summary>
    /// This interface provides an abstract specification of a securiy provider
    /// for encrypting and encyrpting data.  The database object may customize
    /// this service for specialize implementations that embed alternatives
    /// to the key material that is ordinarily visible to the database protection
    /// service.
    /// </summary>
    public interface IDatabaseProtectionService {
        
        /// <summary>
        /// Gets a snapshot of the current credential set supported by
        /// this service.
        /// </summary>
        IEnumerable<ICredential> Credentials { get; }

        /// <summary>
        /// Invoke this method to create a new protected key object.
        /// </summary>
        /// <returns>
        /// Returns an instance of the <seealso cref="IDatabaseKeyHandle"/> referencing
        /// the encryption table key.
        /// </returns>
        IDatabaseKeyHandle CreateKey();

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
        IDatabaseKeyHandle LoadKey(byte[] keymaterial);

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
        IDatabaseKeyHandle OpenKeyCryptogram(string keyid, byte[] cryptogram);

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
        byte[] GenerateKeyCryptogram(IDatabaseKeyHandle handle, string keyid);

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
        byte[] CreateRandom(int length);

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
        /// The plaintext is any buffer of bytes using for encryption.  A null buffer
        /// will result in an initialization vector with no data appended.
        /// </param>
        /// <returns>
        /// Returns a reference to the ciphertext.
        /// </returns>
        byte[] Protect(IDatabaseKeyHandle handle, byte[] plaintext);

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
        byte[] UnProtect(IDatabaseKeyHandle handle, byte[] ciphertext);

        /// <summary>
        /// Invoke this method to add a credential to the service.  This
        /// method will not add the same credential twice.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to a credential to add to the protection
        /// service.
        /// </param>
        void AddCredential(ICredential argument);

        /// <summary>
        /// Invoke this method to remove a credential from the service.  This
        /// method will ignore any credential that is not presently registered
        /// with this service.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to the credential.
        /// </param>
        void RemoveCredential(ICredential argument);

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
        ICredential LookupCredential(string keyid);

    } /* public interface IDatabaseProtectionService */

} /* namespace Security.P4363 */
