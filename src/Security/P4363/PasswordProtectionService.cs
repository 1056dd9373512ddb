using Common;

namespace Security.P4363 {
    /// <summary>
    /// This class serves as a concrete reference to the
    /// <seealso cref="Abstract.ProtectionService"/>.
    /// </summary>
    [IncludeType(typeof(PasswordCredential))]
    public class PasswordProtectionService
        : Abstract.ProtectionService {
        
        /// <summary>
        /// Constructs a new instance of this
        /// <seealso cref="PasswordProtectionService"/>.
        /// </summary>
        public PasswordProtectionService() { }
    } /* public class PasswordProtectionService */
} /* namespace Security.P4363 */
