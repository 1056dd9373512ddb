namespace QUASADEX.Commands.Storage.Parameters
{
	public class StorageCacheStreamParameters
	{
		// An indication whether integrity is a requirement for the stream; such
		// that the cache should use protected storage when required.

		public bool ProtectionRequired;

		// Estimated size, may be 0 if unknown.

		public long EstimatedSize;

    // The stream backing is physically backed, as opposed to a volatile stream
    // or in-interface generated stream dynamically.

    public bool PhysicallyBacked;
  }
}
