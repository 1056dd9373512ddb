/*
 * A namespace whose change sets are stored in a database held in a container file. On the first
 * call to GetConnection, the lazy binding is created from either the connection string that was
 * set or one built from ContainerFile plus credential keys, and the schema is installed.
 * Change-set inserts run through the base class first, then go to the owning file system, and then
 * raise this class's events. Dynamic content is saved by copying it into a DORLERIAStream and
 * keeping only the persisted locator. The replication status read here provides the repository
 * list that DORLERIA4260Stream reads from.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using DORLERIA.Changes;
using DORLERIA.Collections;
using DORLERIA.Collections.Data;
using DORLERIA.Content;
using DORLERIA.Database;
using DORLERIA.Diagnostics;
using DORLERIA.Extensions;
using DORLERIA.Interfaces;
using DORLERIA.Namespaces;
using DORLERIA.Replication;
using DORLERIA.Replication.Data;
using DORLERIA.Repositories;
using DORLERIA.Streams;
using Common;
using Common.Data;
using Common.Stateful;
using Microsoft.SqlServer.Server;
using Security.Context;
using Security.P4363;

namespace DORLERIA.FileSystems
{
	public class DORLERIA4260Namespace : DB4183Namespace, INamespaceEvents
	{
		public string ContainerFile { get; }
		/// <summary>
		/// Set this before the first use of Binding. After the lazy value has been created, later
		/// changes have no effect on the connection.
		/// </summary>
		public string ConnectionString { get; set; }
		readonly Lazy<DatabaseBinding> _binding;
		protected DatabaseBinding Binding { get => _binding.Value; }
		protected DORLERIA4260FileSystem FS { get; }
		protected int ID { get; }
		protected IRepositoryManager Manager { get => RepositoryManager.Instance; }
		protected DORLERIA4260Options Options { get; }
		public sealed override ISecurityContext Security { get; }

		public event NamespaceEventHandler Inserted;
		public event NamespaceEventHandler Completed;
		public event NamespaceEventHandler AttributeSet;
		public event NamespaceEventHandler AttributeDeleted;
		public event NamespaceEventHandler ManifestChanged;

		/// <summary>
		/// fs is required, but security may be null, and then no credential keys go into the built
		/// connection string.
		/// </summary>
		public DORLERIA4260Namespace(DORLERIA4260FileSystem fs, string uri, string containerfile, ISecurityContext security, DORLERIA4260Options options = DORLERIA4260Options.None) : base(uri)
		{
			ID = ObjectIDFactory.Allocate();
			FS = fs ?? throw new ArgumentNullException(nameof(fs));
			ContainerFile = containerfile;
			Security = security;
			Options = options;
			_binding = new Lazy<DatabaseBinding>(ValidateBinding);
			if (ShowSecurity)
			{
				Warning(security == null, "W4350-18: no security specified for {0}.", uri.Quote());
				Trace(security != null, "W4350-18: using security {0}.", security.UserName.Quote());
			}
		}
		public override string ToString() => $"{base.ToString()}({ID})";
		/// <summary>
		/// Verbose is on when the base switch is on or when the namespace Verbose trace flag is
		/// enabled.
		/// </summary>
		protected override bool Verbose { get => base.Verbose || ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceVerboseTraceFlag)); }
		protected bool ShowSetup { get => ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceSetupTraceFlag)); }
		protected bool ShowLocatorWrites { get => false; }
		protected  bool ShowSecurity { get => false; }
		protected bool ShowNotifications { get => ClassTrace.IsTraceEnabled(typeof(DORLERIANamespaceNotificationsTraceFlag)); }
		/// <summary>
		/// Runs at most once, through the Lazy. An explicit ConnectionString takes precedence over
		/// BuildConnectionString. If schema installation throws, the error is only logged as a
		/// warning and the binding is still returned and cached.
		/// </summary>
		DatabaseBinding ValidateBinding()
		{
            var connectionString = ConnectionString ?? BuildConnectionString();
            var binding = DbConnectionFactory.GetBinding(connectionString);

            Trace(Verbose, $"M4262-04: using database [{binding.ConnectionClassType.Name}]:", ObjectDebugFormatter.ToDebugString(binding));

            try
            {
                DORLERIA4260DatabaseInstaller.Install(binding);
            }
            catch (Exception e)
            {
                Warning(true, "E5027-03: database schema DORLERIA installation failed:", connectionString, e);
            }
            return binding;
        }
		/// <summary>
		/// Streams for this namespace resolve through the repository manager's local stream cache.
		/// </summary>
		protected override IStreamRepository ValidateRepository() => Manager.LocalStreamCache;
		public override IDbConnection GetConnection() => Binding.Factory();
		public override Stream GetContent(IStreamContent argument) => argument.GetContent();
		protected override object ResolveRepository(string uri) => RepositoryManager.Instance.GetRepositoryLocator(uri);
		/// <summary>
		/// Copies the whole source into a new DORLERIAStream. The locator is read inside the using
		/// block, so it is captured before the stream is disposed. The returned content points to
		/// the stored data by locator and does not hold an open stream.
		/// </summary>
		protected override IStreamContent WriteDynamicContent(IStreamContent argument)
		{
			IStreamContent result;

			using (var content = argument.GetContent())
			using (var stream = new DORLERIAStream())
			{
				content.CopyTo(stream);

				var locator = stream.PersistedLocator;

				result = new DORLERIA4260Content(FS, locator);
			}
			return result;
		}
		/// <summary>
		/// Runs in this order: base handling, tracing, file-system notification, then events.
		/// Aggregate change sets still reach FS.OnChangeSetInserted, but they raise none of this
		/// class's events. For a non-aggregate set, Inserted and Completed fire back to back with
		/// the same change set.
		/// </summary>
		protected override void OnChangeSetInserted(ChangeSet cset)
		{
			base.OnChangeSetInserted(cset);
			Trace(ShowNotifications, $"M4434-11: collection {FS.CollectionName} change-set{(cset.IsAggregate ? " aggregate" : "")} inserted:", cset.ToDebugString());
			FS.OnChangeSetInserted(cset);
			if (!cset.IsAggregate)
			{
				Inserted?.Invoke(this, new NamespaceEventArgs(NamespaceEventCode.Insert, cset));
				Completed?.Invoke(this, new NamespaceEventArgs(NamespaceEventCode.Complete, cset));
				var change = IsManifestIncluded(cset);

				// A manifest.xml change raises ManifestChanged. FS.OnManifestChanged then gets
				// true when that change is not user-visible, for example a deletion.
				if (change != null)
				{
					ManifestChanged?.Invoke(this, new NamespaceEventArgs(NamespaceEventCode.ManifestChange, cset));
					FS.OnManifestChanged(cset, !change.IsUserVisible());
				}
			}
		}
		protected override ReadOptions OnReadBefore(ReadOptions query)
		{
			query = base.OnReadBefore(query);
			// The file system becomes the content source only when the caller left ContentSource
			// null.
			query.ContentSource = query.ContentSource ?? FS;
			return query;
		}
		protected override ChangeSet OnReadAfter(ChangeSet cset)
		{
			cset = base.OnReadAfter(cset);
			return cset;
		}
		/// <summary>
		/// Fixed provider keys plus ContainerFile as the data source. InstallSecurity may append
		/// Security and KeyID, and then the collection is flattened with ToAttributeList.
		/// </summary>
		string BuildConnectionString()
		{
			var p = new NameValueCollection
			{
				{ "Provider", "VDB" },
				{ "Data Source", ContainerFile },
				{ "BlockDeviceDriver", "cs:" },
				{ "Initial Catalog", "AONFS4260" }
			};
			InstallSecurity(p);
            var result = p.ToAttributeList();
            return result;
        }
		/// <summary>
		/// Adds nothing when Security is null. A security context that is not an ICredential only
		/// causes a warning and adds no keys. A credential is registered with the protection
		/// service for its DeviceProtectionMethod before its keys are added.
		/// </summary>
		void InstallSecurity(NameValueCollection p)
		{
			if (Security != null)
			{
				var pr = Security as ICredential;
				if (pr != null)
				{
					Trace(ShowSecurity, $"M4298-01: using protection method {Security.DeviceProtectionMethod}.");
					var pm = ProtectionManager.Instance;
					var ps = pm.GetService(Security.DeviceProtectionMethod);
					Trace(ShowSecurity, $"M4298-07: credential {pr.KeyIdentifier} register at [{pr?.ToString()}] ...");
					ps.AddCredential(pr);
					p.Add("Security", Security.DeviceProtectionMethod);
					p.Add("KeyID", pr.KeyIdentifier);
				}
				else
				{
					Warning(true, $"W4279-15: credential [{Security}] was not supported.");
				}
			}
		}
		/// <summary>
		/// Opens a new connection for each call and takes the first status row for this URI. When
		/// there is no row, it returns an empty status whose Publications list is empty, not null.
		/// </summary>
		public CollectionReplicationStatus GetReplicationStatus()
		{
            CollectionReplicationStatus result = null;

			using (var cx = new DbCommandContext(GetConnection(), true))
			{
				result = DORLERIAReplicationDA.QueryReplicationStatus(cx, URI).FirstOrDefault();
			}
			if (result == null)
			{
				result = new CollectionReplicationStatus();
				result.Publications = new List<CollectionPublisherStatus>();
			}
			return result;
		}
		Change IsManifestIncluded(ChangeSet cset)
		{
			Change result = null;

			// Also returns null for aggregate sets, even when they contain manifest.xml.
			if (!cset.IsAggregate && cset.ExtractChange("manifest.xml") is Change change)
			{
				result = change;
			}
			return result;
		}
		RepositoryLocatorList ConvertUriToLocatorList(IEnumerable<string> urilist)
		{
            // Each URI is passed to RepositoryManager.Lookup, in the order given.
            var result = new RepositoryLocatorList(urilist.Select(u => RepositoryManager.Lookup(u)));

            return result;
		}
	}
}
