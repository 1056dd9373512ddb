using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace DRATAVEL.Configuration
{
	/// <summary>
	/// The host's settings. Each data member is a configuration key, read from the configuration
	/// file's appSettings and from -p Name=Value; null means not given.
	/// </summary>
	public class CUBEConfigurationParameters
	{
		/// <summary>
		/// The repository's qualified name; defaults to HostName.
		/// </summary>
		public string RepositoryName { get; set; }

		/// <summary>
		/// The host's qualified name.
		/// </summary>
		public string HostName { get; set; }

		public string RepositoryDisplayName { get; set; }

		public string RepositoryDescription { get; set; }

		/// <summary>
		/// The repository certificate source: a name, or certhash:HEX.
		/// </summary>
		public string RepositoryCertificate { get; set; }

		/// <summary>
		/// Services the repository offers, separated by space, comma or semicolon.
		/// </summary>
		public string RepositoryServices { get; set; }

		/// <summary>
		/// The address the HTTPS server binds; default all interfaces.
		/// </summary>
		public string RepositoryLocalIPAddress { get; set; }

		/// <summary>
		/// The HTTPS server's port; default 4712.
		/// </summary>
		public string RepositoryLocalHttpPort { get; set; }

		/// <summary>
		/// http, https, cube or crrp, separated by space, comma or semicolon; default http.
		/// </summary>
		public string Protocols { get; set; }

		/// <summary>
		/// CUBE.NET relay endpoints, separated by space, comma or semicolon.
		/// </summary>
		public string CubeNetRelayEndpoints { get; set; }

		/// <summary>
		/// Enables management information (MIF) in this domain.
		/// </summary>
		public string ManagementDomain { get; set; }

		/// <summary>
		/// The system service's name; default cuho.
		/// </summary>
		public string ServiceName { get; set; }

		public string ServiceDisplayName { get; set; }

		/// <summary>
		/// The directory relative paths start from; default the program's working directory.
		/// </summary>
		public string WorkingDirectory { get; set; }

		/// <summary>
		/// The data directory, relative to WorkingDirectory.
		/// </summary>
		public string DataDirectory { get; set; }

		/// <summary>
		/// The database source: for VDB a directory in the data directory (default Database), for MSSQL a server.
		/// </summary>
		public string DataSource { get; set; }

		/// <summary>
		/// VDB (default) or MSSQL.
		/// </summary>
		public string DatabaseProvider { get; set; }

		public string DatabaseCatalogName { get; set; }

		/// <summary>
		/// Default &lt;DatabaseCatalogName&gt;.bup in the data directory.
		/// </summary>
		public string DatabaseBackupFileName { get; set; }

		public string LocalWebApplicationDirectory { get; set; }

		public string LocalCacheDirectory { get; set; }

		/// <summary>
		/// The TLS certificate: a .pfx file in the data directory, or a name in the machine store.
		/// </summary>
		public string ServerCertificate { get; set; }

		/// <summary>
		/// Narrows a store lookup of ServerCertificate.
		/// </summary>
		public string ServerCertificateHash { get; set; }

		/// <summary>
		/// Opens a ServerCertificate .pfx file.
		/// </summary>
		public string ServerCertificatePassword { get; set; }

		/// <summary>
		/// Opens the repository certificate's .pfx file.
		/// </summary>
		public string PfxPassword { get; set; }

		/// <summary>
		/// Supervisor names.
		/// </summary>
		public string Supervisor { get; set; }

		/// <summary>
		/// Forwards the log to this address.
		/// </summary>
		public string LogDestination { get; set; }

		/// <summary>
		/// Where log.&lt;ServiceName&gt;.txt is written; default WorkingDirectory.
		/// </summary>
		public string LogDirectory { get; set; }

		/// <summary>
		/// autotrace or disable; writing the log file is off by default.
		/// </summary>
		public string PrimaryLogEnabled { get; set; }

		/// <summary>
		/// Trace tags, separated by space, comma or semicolon, applied with log forwarding.
		/// </summary>
		public string TraceFlags { get; set; }

		/// <summary>
		/// rsh enables the publisher's diagnostic shell.
		/// </summary>
		public string EnableDiagnosticShell { get; set; }

		public string ManifestCatalog { get; set; }

		/// <summary>
		/// User names, separated by semicolon, given public access.
		/// </summary>
		public string PublicAccess { get; set; }

		public string VoucherCodeDefault { get; set; }

		/// <summary>
		/// Default 1gby.
		/// </summary>
		public string CapacityDefault { get; set; }

		/// <summary>
		/// Default 1gb.
		/// </summary>
		public string QuotaDefault { get; set; }

		/// <summary>
		/// DataDirectory made absolute against WorkingDirectory (else the current directory); the
		/// working directory itself when none is given.
		/// </summary>
		public string GetDataDirectory()
		{
			var working = WorkingDirectory ?? Directory.GetCurrentDirectory();
			return Path.GetFullPath(DataDirectory == null ? working : Path.Combine(working, DataDirectory));
		}

		/// <summary>
		/// The connection string of DbConnectionFactory for DatabaseProvider, DataSource and
		/// DatabaseCatalogName. A VDB source lies in <paramref name="datadirectory"/> (default
		/// GetDataDirectory()), and createif lets the engine create a missing database.
		/// </summary>
		public string GetConnectionString(bool createif = false, string datadirectory = null)
		{
			var provider = DatabaseProvider ?? "VDB";
			var attributes = new List<KeyValuePair<string, string>>();
			attributes.Add(new KeyValuePair<string, string>("Provider", provider));

			if ("MSSQL".Equals(provider, System.StringComparison.OrdinalIgnoreCase))
			{
				attributes.Add(new KeyValuePair<string, string>("Data Source", DataSource ?? "localhost"));
				attributes.Add(new KeyValuePair<string, string>("Integrated Security", "true"));
			}
			else if ("PGSQL".Equals(provider, System.StringComparison.OrdinalIgnoreCase))
			{
				// DataSource holds Npgsql's own keys (Host=...;Username=...;Password=...), the
				// catalog is its Database.
				return "Provider=" + provider + ";" + (DataSource ?? "Host=localhost") + (DatabaseCatalogName != null ? ";Database=" + DatabaseCatalogName : "");
			}
			else
			{
				attributes.Add(new KeyValuePair<string, string>("Data Source", Path.Combine(datadirectory ?? GetDataDirectory(), DataSource ?? "Database")));
				if (createif)
					attributes.Add(new KeyValuePair<string, string>("CreateIf", "true"));
			}

			if (DatabaseCatalogName != null)
				attributes.Add(new KeyValuePair<string, string>("Initial Catalog", DatabaseCatalogName));

			return string.Join(";", attributes.Select(a => a.Key + "=" + a.Value));
		}
	}
}
