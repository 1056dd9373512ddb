namespace Security.P4363 {
	/// <summary>
	/// This class provides a basic in-memory representation of
	/// database protection key material.
	/// </summary>
	public class ProtectionKeyMaterial {
		/// <summary>
		/// The algorithm identifier to use when creating the
		/// key and initialization vector.
		/// </summary>
		public object AlgorithmIdentifier;
		/// <summary>
		/// This is a symmetric encryption key.  It shall be 32 bytes.
		/// </summary>
		public byte[] EncryptionKey;
	}

}
