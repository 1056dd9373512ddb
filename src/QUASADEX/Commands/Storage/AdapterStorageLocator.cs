/*
 * Abstract locator that wraps another StorageLocator, held in OriginalLocator.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Storage
	{

	public abstract class AdapterStorageLocator : StorageLocator
		{
		[ SerializationSyntax (2) ]
		public StorageLocator OriginalLocator;
		}
	}
