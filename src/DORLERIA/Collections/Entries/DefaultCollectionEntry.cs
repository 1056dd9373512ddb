/*
 * Acts as a remote collection entry: it builds its file-system projector through the collection
 * manager and, when the projector's IO raises namespace events, forwards them. Persisted
 * insertions go to the collection manager and manifest changes go to the mount manager. Its master
 * repository is the first replication binding of its file system.
 */
using DORLERIA.FileSystems;
using System.Security;

using Common;

using DORLERIA.Namespaces;
using DORLERIA.Interfaces;
using DORLERIA.Repositories;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;


using DORLERIA.Collections.Abstract;
using System.Linq;

namespace DORLERIA.Collections.Entries
{
	#region Class DefaultCollectionEntry

	/// <summary>
	/// Default collection projector entry.
	/// </summary>
	internal class DefaultCollectionEntry: CollectionProjectorEntry
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="DORLERIA.Collections.Entries.DefaultCollectionEntry"/> class.
		/// </summary>
		/// <param name="parent">The parent.</param>
		/// <param name="uri">The URI.</param>
		public DefaultCollectionEntry(ICollectionPresenter parent, string uri) : base(parent, uri)
		{}
		
		protected sealed override IFileSystemProjector ValidateProjector()
		{
			var projector = Collections.CreateFileSystem(this);

			// Subscriptions are made only when the IO implements INamespaceEvents; otherwise the
			// projector is returned without any event forwarding.
			if ( projector.IO is INamespaceEvents ntfy )
			{
				ntfy.Inserted += OnNamespaceInserted;
				ntfy.ManifestChanged += OnManifestChanged;
			}
			return projector;
		}

		private void OnNamespaceInserted(object sender, NamespaceEventArgs e)
		{
			// Only persisted insertions are forwarded, and only once the entry is ready; other
			// codes, and events that arrive before readiness, are dropped.
			if ( e.Code == NamespaceEventCode.Persisted && IsReady )
				Collections.NotifyChange(this, e.ChangeSet);
		}

		private void OnManifestChanged(object sender, NamespaceEventArgs e)
		{
			// If no mount manager service is registered, the manifest change is ignored.
			if ( Collections.TryGetService<IMountManager>() is IMountManager mm )
				mm.Report(this);
		}

		public override bool IsLocal => false;

		public override IRepositoryLocator MasterRepository => GetMasterRepository();

		private IRepositoryLocator GetMasterRepository()
		{
			IRepositoryLocator master = null;

			// Stays null when the file system does not replicate or has no bindings.
			if ( FS is IFileSystemReplication repl )
				master = repl.RepositoryBindings.FirstOrDefault();

			return master;
		}
	}

	#endregion
}
