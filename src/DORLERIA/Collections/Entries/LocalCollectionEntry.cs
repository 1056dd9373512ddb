using System;

using Common;

using DORLERIA.Interfaces;
using DORLERIA.FileSystems;

using DORLERIA.Collections.Data;

using DORLERIA.Collections.Abstract;

namespace DORLERIA.Collections.Entries
{
	#region Class LocalCollectionEntry

	/// <summary>
	/// Local collection projector entry.
	/// </summary>
	internal class LocalCollectionEntry: LocalCollectionProjectorEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DORLERIA.Collections.Entries.LocalCollectionEntry"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="uri">The URI.</param>
		/// <param name="localpath">The local path.</param>
		public LocalCollectionEntry(ICollectionPresenter parent, Uri uri, string localpath) : base(parent, uri, localpath)
		{}
		
		protected override IFileSystemProjector ValidateProjector()
		{
			// A local entry projects its local path directly, with no replication and so no master
			// to escalate to.
			var fspres = new LocalFileSystemProjector(LocalPath);

			return fspres;
		}
	}

	#endregion
}
