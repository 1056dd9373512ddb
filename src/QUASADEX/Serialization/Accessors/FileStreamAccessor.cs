/*
 * Opens a local file on each GetStream call, creating it if absent even for reading; write mode is
 * read-write and unshared, read mode read-only and shareable for reads.
 */
using System.IO;

namespace QUASADEX.Serialization.Accessors
{
	public class FileStreamAccessor : StreamAccessor
	{
		private string _localpath;
		private bool _forwrite;

		public override bool DisposeOnClose => true;

		public FileStreamAccessor(string localpath, bool write)
		{
			_localpath = localpath;
			_forwrite = write;
		}

		public override Stream GetStream()
		{
			return File.Open(_localpath, FileMode.OpenOrCreate, _forwrite ? FileAccess.ReadWrite : FileAccess.Read, _forwrite ? FileShare.None : FileShare.Read);
		}
	}
}
