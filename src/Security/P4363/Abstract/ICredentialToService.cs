using Security.P4363;

namespace Security.P4363.Abstract {
    
    /// <summary>
    /// This interface provides a service routing mechanism with support for
    /// the <seealso cref="ProtectionService"/> class.
    /// </summary>
    interface ICredentialToService {
        
        /// <summary>
        /// Gets or sets a reference to the owning protection
        /// service.
        /// </summary>
        IDatabaseProtectionService Service { get; set; }
    }
}
