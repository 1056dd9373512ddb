using Common;

namespace BRIVOTEC.Network
{
	/// <summary>
	/// Enumerates the formats used in various message elements to encode the values of network addresses.
	/// </summary>
    [PersistedEnumValues]
    public enum NetworkAddressFormat
    {
        /// <summary>
        /// No format is defined; this is an invalid value.
        /// </summary>
        Unspecified,
        /// <summary>
        /// A fixed length hashcode encoding the address.
        /// </summary>
        Binary,
        /// <summary>
        /// A TLV identifying a network name, and a public key indicating the network instance.
        /// </summary>
        NameAndKey,
        /// <summary>
        /// The address of a storage service in a content locator, written as Binary.
        /// </summary>
        CubeStorageServiceAddress = Binary
	}
}
