/*
 * Last layer of the file-store chain; it only forwards the target.
 */
using Common;


namespace QUASADEX.Catalog.Implementation.FileStore
{
	/*
		Class   - FileStore2Z
	*/
	public abstract class FileStore2Z : FileStore22Serialization
	{
		public FileStore2Z(IExecutionTarget target) : base(target)
		{
		}
	}
}
