using System.Security.Cryptography;

namespace Security.P4363 {
    
    /// <summary>
    /// This interface represents a simple credential object interface used to 
    /// prodcue the key encryption key (KEK) used to protect table keys.
    /// </summary>
    public interface ICredential {
        
        /// <summary>
        /// Gets a reference to the key identifier (kid) for this
        /// credential.
        /// </summary>
        string KeyIdentifier { get; }

        /// <summary>
        /// Gets the default username to apply if this encryption
        /// method requires one.
        /// </summary>
        string UserName { get; }
        
        /// <summary>
        /// Gets a reference to a <seealso cref="ICredentialParameters"/> interface
        /// for this credential.
        /// </summary>
        ICredentialParameters Parameters { get; }

        /// <summary>
        /// Invoke this method to encode an encryption key into a cryptogram.
        /// This is a cryptogram of the table key that can be stored in
        /// the protection key table in the metadata database.
        /// </summary>
        /// <param name="argument">
        /// The value argument is the database protection key object to be that
        /// will be encoded (and encrypted) as a cryptogram.
        /// </param>
        /// <returns>
        /// Returns a reference to the newly created cryptogram, or
        /// a null reference if the methods does not support the key
        /// object being extracted.
        /// </returns>
        byte[] ExportEncryptionKey(IDatabaseKeyHandle argument);

        /// <summary>
        /// Invoke this emthod to compose a new database protection key object
        /// from the specified cryptogram by decrypting the cryptogram and
        /// building a key from the decrypted protection key material.
        /// </summary>
        /// <param name="argument">
        /// The argument is a reference to the database protection key cryptogram.
        /// </param>
        /// <returns>
        /// Returns a reference to the resulting database encryption key, or a
        /// null reference if the specified cryptogram did not apply to this
        /// credential.
        /// </returns>
        IDatabaseKeyHandle ImportEncryptionKey(byte[] argument);
    
    } /* public interface ICredential */

} /* namespace Security.P4363 */
