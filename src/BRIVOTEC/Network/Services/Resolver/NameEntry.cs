using System.Collections.Generic;

namespace BRIVOTEC.Network.Services.Resolver
{
    /// <summary>
    /// Name entry, representing a service-name association in the catalog.
    /// </summary>
    internal class NameEntry
    {
        /// <summary>
        /// Because this is a set, publishing the same service address twice under one name keeps
        /// only one association.
        /// </summary>
        private readonly HashSet<NetworkAddress> _entries;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="sname">Service-name.</param>
        public NameEntry(string sname)
        {
            ServiceName = sname;
            _entries = new HashSet<NetworkAddress>();
        }

        /// <summary>
        /// Gets the service name.
        /// </summary>
        /// <value>Name string.</value>
        public string ServiceName { get; }

        /// <summary>
        /// Gets the collection of service addresses.
        /// </summary>
        /// <value>Collection of <see cref="NetworkAddress"/> instance.</value>
        public IEnumerable<NetworkAddress> ServiceAddresses
        {
            // This returns the live set, not a copy. Adding or removing a service while a caller
            // enumerates it makes the enumeration throw.
            get { return _entries; }
        }

        /// <summary>
        /// Associates service address with service name.
        /// </summary>
        /// <param name="address">Service address.</param>
        /// <returns>Returns true iff new.</returns>
        public bool AddService(NetworkAddress address)
        {
            // Returns false for an address already associated, which lets callers tell whether the
            // catalog changed.
            return _entries.Add(address);
        }

        /// <summary>
        /// Disassociates service address with service name.
        /// </summary>
        /// <param name="address">Service address.</param>
        /// <returns>Returns true iff matched.</returns>
        public bool RemoveService(NetworkAddress address)
        {
            // Returns false when the address was not associated, so revoking twice does no harm.
            return _entries.Remove(address);
        }
    } // class
}
