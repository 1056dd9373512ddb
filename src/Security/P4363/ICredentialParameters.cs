using Security.Interfaces.Passwords;

namespace Security.P4363 {
    /// <summary>
    /// Provides a conventional property set interface to be used by
    /// implementations of the <seealso cref="ICredential"/>
    /// interface.
    /// </summary>
    public interface ICredentialParameters {
        
        /// <summary>
        /// Gets the value of the display name for the credential object.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Gets the value of the password referenced by the credential.
        /// </summary>
        IPasswordHandle Password { get; }

        /// <summary>
        /// Gets the value of the file name referenced by the credential.
        /// </summary>
        string FileName { get; }

        /// <summary>
        /// Gets the value of the windows security directory.
        /// </summary>
        string SecurityDirectory { get; }
    } /* public interface ICredentialParameters */
} /* namespace Security.P4363 */
