/*
 * Abstract end of the file-store chain, adding nothing to FileStore12Protection.
 */
using Common;
using Security.Interfaces.Protection;

namespace DORLERIA.Implementation.FileStore
{
	public abstract class FileStore1Z : FileStore12Protection
	{
		protected FileStore1Z() : base() { }
	}
	// FileStore1Z
}
// DORLERIA.Implementation
