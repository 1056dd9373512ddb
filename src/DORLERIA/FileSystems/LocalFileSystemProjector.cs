/*
 * Presents a local directory as a file system. The LocalFileSystemNamespace is opened on the first
 * access to IO, and listing, stats, directory creation and deletion all go through it. OpenFile
 * checks stats through that namespace and then opens the file directly under the root path with
 * File.Open.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORLERIA.Changes;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Local;
using DORLERIA.Replication.Data;
using DORLERIA.Streams;
using Common;

namespace DORLERIA.FileSystems
{
	public class LocalFileSystemProjector : IFileSystemProjector
	{
		private readonly Lazy<LocalFileSystemNamespace> _io;
        private readonly string _localpath;

		public IRepositoryLocator DefaultRepository { get => null; }
		public INamespaceIO IO { get => _io.Value; }
		public string CollectionName { get; set; }
		public string URI { get; }

		public LocalFileSystemProjector(string localpath = null)
		{
			// A null path means the current directory at construction time. The URI is built from
			// the path and may be relative.
			_localpath = localpath ?? Directory.GetCurrentDirectory();
			_io = new Lazy<LocalFileSystemNamespace>(ValidateIO);
			URI = new Uri(_localpath, UriKind.RelativeOrAbsolute).ToString();
		}
		/// <summary>
		/// Runs once, through the Lazy, and ignores the value that Open returns through its out
		/// parameter.
		/// </summary>
		LocalFileSystemNamespace ValidateIO()
		{
			var result = new LocalFileSystemNamespace();

			result.Open(_localpath, out _);

			return result;
		}
        public void Dispose()
		{
		}
		public void CreateDirectory(string pathspec) => IO.CreateDirectory(pathspec);
		public IEnumerable<string> GetFiles(string pathspec)
		{
			// Keeps only File elements. Each name is appended to the parsed pathspec segments and
			// turned back into a path, and the list is built before returning.
			var path = PathBuilder.Parse(pathspec).ToArray();
			var index = IO.Read(new ReadOptions(pathspec));
			var result = index.Elements.Where(e => e.Kind == Template.File).Select(e => path.Concat(new[] { e.Name }).ToPath());

			return result.ToList();
		}
		public Change Stats(string pathspec) => IO.GetStats(pathspec);
		/// <summary>
		/// The deletion is written as a change set with a single delete element.
		/// </summary>
		public void Delete(string pathspec) => IO.Write(ChangeSetFactory.CreateChangeSet().WithElement(ChangeSetFactory.Delete(pathspec)));
		/// <summary>
		/// An existing user-visible file is refused for CreateNew and opened only when its content
		/// is dynamic. A missing file is opened only in a creating mode. For example, Open,
		/// Truncate or Append on a missing file throws "file not found".
		/// </summary>
		public Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite)
		{
			Stream result;
			var lpath = Path.Combine(_localpath, pathspec);
			var stats = Stats(pathspec);

			if (stats?.Kind.IsUserVisible() ?? false)
			{
				if (mode == FileMode.CreateNew)
				{
					throw new ApplicationException("E4514-17: file exists.");
				}
				if (stats.Content is IDynamicStreamContent)
				{
					result = File.Open(lpath, mode, access);
				}
				else
				{
					throw new FileNotFoundException("E4424-26: file content unavailable.");
				}
			}
			else if (ShouldCreateFile(mode))
			{
				result = File.Open(lpath, mode, access);
			}
			else
			{
				throw new FileNotFoundException("E4424-25: file not found.");
			}
			return result;
		}
		/// <summary>
		/// Returns true only for the three modes that can create a file. Open, Truncate and Append
		/// return false.
		/// </summary>
		bool ShouldCreateFile(FileMode mode)
		{
			switch (mode)
			{
				case FileMode.Create:
				case FileMode.CreateNew:
				case FileMode.OpenOrCreate:
					return true;
			}
			return false;
		}
		/// <summary>
		/// Always throws, because local directories have no replication status.
		/// </summary>
		public CollectionReplicationStatus GetReplicationStatus()
		{
			throw new NotSupportedException();
        }
	}
}
