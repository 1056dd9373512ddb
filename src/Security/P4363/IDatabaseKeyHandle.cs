using System.Security.Cryptography;

namespace Security.P4363 {

    /// <summary>
    /// This interface provides an abstraction of the database protection
    /// key handle.  This object represents the actual encryption key value
    /// and provides additional support use in the components of Sqlite
    /// that owns these objects.
    /// </summary>
    public interface IDatabaseKeyHandle {
        
        /// <summary>
        /// Gets the checksum of the actual key material embedded in
        /// the handle.
        /// </summary>
        string Checksum { get; }

        /// <summary>
        /// Invoke this method to create a symmetric cipher transformation object
        /// for product encryption based on the specified initialization vector
        /// (iv).  The underlying key is embedded into the cipher transformation
        /// object.
        /// </summary>
        /// <param name="iv">
        /// The argument is the initialization vector (iv).
        /// </param>
        /// <returns>
        /// Returns a reference to the cryptographic engine.
        /// </returns>
        ICryptoTransform CreateEncryptor(byte[] iv);


        /// <summary>
        /// Invoke this method to create a symmetric cipher transformation object
        /// for product decryption based on the specified initialization vector
        /// (iv).  The underlying key is embedded into the cipher transformation
        /// object.
        /// </summary>
        /// <param name="iv">
        /// The argument is the initialization vector (iv).
        /// </param>
        /// <returns>
        /// Returns a reference to the cryptographic engine.
        /// </returns>
        ICryptoTransform CreateDecryptor(byte[] iv);
    } /* public interface IDatabaseKeyHandle */
} /* namespace Security.P4363 */
