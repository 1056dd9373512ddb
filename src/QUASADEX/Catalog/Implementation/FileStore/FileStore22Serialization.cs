/*
 * Writes each object handed to OnWriteObject into the base store's Writer through the lazily
 * created serializer.
 */
using Common;


namespace QUASADEX.Catalog.Implementation.FileStore
{
	/*
		Class - FileStore22Serialization
		Design - Define serialization of objects.
	*/
	public abstract class FileStore22Serialization : FileStore21Storage
	{
		public FileStore22Serialization(IExecutionTarget target) : base(target)
		{
		}

		protected override void OnWriteObject(object argument)
		{
			ObjectSerializer.Serialize(argument, Writer);
		}
	}
}
