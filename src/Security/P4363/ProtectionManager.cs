using Common;
using Common.Stateful;

using System;
using System.Collections.Generic;

namespace Security.P4363 {
    
    /// <summary>
    /// This class extends the <seealso cref="StatefulObject"/> class 
    /// to implement the singleton pattern for the protection manager.
    /// </summary>
    public class ProtectionManager
        : StatefulObject {
        
        /// <summary>
        /// Lazy with default thread safety builds the single instance once, on the first access to
        /// Instance.
        /// </summary>
        private static readonly Lazy<ProtectionManager> _instance
            = new Lazy<ProtectionManager>(
                () => new ProtectionManager());

        /// <summary>
        /// Gets a reference to the static/singleton implementation for this
        /// <seealso cref="ProtectionManager"/> class.
        /// </summary>
        public static ProtectionManager Instance => _instance.Value;
        
        /// <summary>
        /// Constructs an instance of this <seealso cref="ProtectionManager"/>
        /// class.
        /// </summary>
        private ProtectionManager() {
            _servicemap = new Dictionary<string, IDatabaseProtectionService>();
            // The "password" method is present by default, but RegisterService can replace it.
            _servicemap.Add(@"password", new PasswordProtectionService());
        }

        private readonly Dictionary<string, IDatabaseProtectionService> _servicemap;

        /// <summary>
        /// Invoke this method to register a new service for handling key generation
        /// and credential database operations for the specified protection method.
        /// </summary>
        /// <param name="methodname">
        /// The argument is the name of the proteciton method.
        /// </param>
        /// <param name="service">
        /// The argument is a reference to the protection service.
        /// </param>
        public void RegisterService(string methodname, IDatabaseProtectionService service) {
            // Indexer assignment overwrites an existing registration with the same name instead of
            // throwing. Names are compared case-sensitively.
            _servicemap[methodname] = service;
        }

        /// <summary>
        /// Gets a reference to the protection service associated with
        /// the specified method.
        /// </summary>
        /// <param name="methodname">
        /// The argument is the name of the proteciton method.
        /// </param>
        /// <returns>
        /// Returns the database protection service responsible for handling
        /// requests on the specified method.
        /// </returns>
        /// <exception cref="NotSupportedException">
        /// Thrown if not service has been register for the specified method
        /// name.
        /// </exception>
        public IDatabaseProtectionService GetService(string methodname) {
			// Unknown names throw instead of returning null. A null name throws
			// ArgumentNullException from the dictionary.
			if (_servicemap.TryGetValue(methodname, out var service)) {
				return service;
			}
			else {
				throw new NotSupportedException(
					$@"E4247-04: protection method {methodname.Quote()} was not supported by any service.");
			}
		}


	} /* public class ProtectionManager */
} /* namespace Security.P4363 */
