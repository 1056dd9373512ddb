/*
 * Request record pairing a requestor object with storage cache stream parameters.
 */
using QUASADEX.Commands.Storage.Parameters;

namespace QUASADEX.Commands.Storage
	{

	public class StorageCacheBufferRequest
		{
		public object Requestor;
		public StorageCacheStreamParameters Parameters;
		}
	}
