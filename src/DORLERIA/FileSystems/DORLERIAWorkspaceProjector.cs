/*
 * Presents all workspace collections as one file system. Each path is resolved through
 * Workspace.GetStats to the collection entry that owns it. The entry's presentation-path prefix is
 * removed, and the call goes to that entry's file system with the remaining relative path. Stats
 * goes straight to the workspace, which also serves as IO.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Replication.Data;
using Common;

namespace DORLERIA.FileSystems
{
	public class DORLERIAWorkspaceProjector : IFileSystemProjector
	{
		public string CollectionName { get => "R4462-05:TODO:CollectionName"; }
		public IRepositoryLocator DefaultRepository { get => Workspace.DefaultRepository; }
		protected int ID { get; }
		public INamespaceIO IO { get => Workspace; }
		public ICollectionManager Workspace { get; }
		public string URI { get => "dorleria:workspace"; }
		public DORLERIAWorkspaceProjector(ICollectionManager workspace)
		{
			ID = ObjectIDFactory.Allocate();
			Workspace = workspace;
		}
		public override string ToString() => $"{GetType().Name}({ID})";
		/// <summary>
		/// Does nothing, and does not dispose the workspace.
		/// </summary>
		public void Dispose()
		{
		}
		/// <summary>
		/// Throws when no entry owns the path. For example, with presentation path a/b, the
		/// pathspec a/b/c/d becomes c/d for the entry's file system.
		/// </summary>
		public void CreateDirectory(string pathspec)
		{
			var pathelements = PathBuilder.Parse(pathspec);

			var si = Workspace.GetStats(out ICollectionManagerEntry e, pathelements);
			if (e == null)
			{
				throw new NotSupportedException("E4377-14: the specified path is not associated with a collection.");
			}
			e.FS.CreateDirectory(pathelements.Skip(e.PresentationPath.Length).ToPath());
		}
		/// <summary>
		/// Does nothing when the stats are null or the item is not user-visible.
		/// </summary>
		public void Delete(string pathspec)
		{
            var pathelements = ((List<string>)PathBuilder.Parse(pathspec)).ToArray();
			var si = Workspace.GetStats(out ICollectionManagerEntry e, pathelements);
			if (si?.IsUserVisible() ?? false)
			{
				e.FS.Delete(pathelements.Skip(e.PresentationPath.Length).ToPath());
            }
		}
		public IEnumerable<string> GetFiles(string pathspec)
		{
			throw new NotImplementedException();
		}
		/// <summary>
		/// Uses two distinct errors: no owning entry, or an entry whose file system is not itself
		/// an IFileSystemProjector.
		/// </summary>
		public Stream OpenFile(string pathspec, FileMode mode = FileMode.OpenOrCreate, FileAccess access = FileAccess.ReadWrite)
		{
			Stream result;
			var pathelements = PathBuilder.Parse(pathspec);
			var cfsx = Workspace.GetStats(out ICollectionManagerEntry e, pathelements);

			if (e != null)
			{
				if (e.FS is IFileSystemProjector fs)
				{
					var path = pathelements.Skip(e.PresentationPath.Length).ToPath();

					result = fs.OpenFile(path, mode, access);
				}
				else
				{
					throw new NotSupportedException("E4377-17: file-system unavailable.");
				}
			}
			else
			{
				throw new NotSupportedException("E4377-18: collection unavailable.");
			}
			return result;
		}
		public Change Stats(string pathspec) => IO.GetStats(pathspec);
	}
}
