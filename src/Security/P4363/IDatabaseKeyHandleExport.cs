using Security.P4363;

namespace Security.P4363 {
    
    /// <summary>
    /// This interface provides a specification wrapper for access to
    /// database protection key material.
    /// </summary>
    public interface IDatabaseKeyHandleExport
        : IDatabaseKeyHandle {
        
        /// <summary>
        /// Gets a reference to the encryption key material.
        /// </summary>
        /// <returns>
        /// Returns a reference to the key material.
        /// </returns>
        ProtectionKeyMaterial GetKeyMaterial();
    } /* public interface IDatabaseKeyHandleExport */

} /* namespace Security.P4363 */
