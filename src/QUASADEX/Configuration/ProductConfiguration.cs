#region

using System;

#endregion

namespace QUASADEX.Configuration
{
		/// <summary>
		/// Static repository for product wide configuration information.
		/// </summary>
    public static class ProductConfiguration
    {
				/// <summary>
				/// Most selfhosted deployment domains SHOULD have the same domain as
				/// their most superior domain.
				/// </summary>
				public const string DefaultDeploymentDomain = "bralera.com";

				/// <summary>
				/// All published manifests contain a reference to next one up the chain
				/// hierachy. The default superior domain is bralera.com, the
				/// manifest-publisher domain, where QUASADEX can be selfhosted.
				/// </summary>
				public const string DefaultSuperiorDomain = "bralera.com";

				/// <summary>
				/// Location of the web content update servers from which QUASADEX can be
				/// downloaded.
				/// </summary>
				public const string WebContentLocation = "https://bralera.com";

				/// <summary>
				/// The maximum size of a volume
				/// </summary>
				public const long DefaultMediaLimit = 64000000;

				/// <summary>
				/// Extension given to all quasadex volumes.
				/// </summary>
				public const string MediaFileExtension = ".quasadex";

				/// <summary>
				/// Default publication box of the help system.
				/// </summary>
				public const string HelpSystemPublicationIdentifier = "quasadex:bralera.com:publication:help-system:2130";

				/// <summary>
				/// Default page for the 'help' command.
				/// </summary>
				public const string DefaultPageRelativeURI = "index.html";

				/// <summary>
				/// Pipe name QUASADEX uses to contact the shell.
				/// <remarks>
				/// quasadex:addressbook:network:machine:caaccf39-f743-4076-b029-5bdab0d93cbb:NamedPipe:"./pipe/quasadex"
				/// </remarks>
				/// </summary>
				public const string DefaultQuasadexNamedPipe = ".\\\\pipe\\quasadex";

				/// <summary>
				/// Name of the console assembly.
				/// </summary>
				public const string ConsoleAssemblyName = "quasadex.console";

				/// <summary>
				/// Name of the shell assembly.
				/// </summary>
				public const string ConsoleShellAssembly = "quasadex.shell";

				/// <summary>
				/// Key name attribute of the storage controler.
				/// </summary>
				public const string AppDataDirectory = "AppDataDirectory";

				/// <summary>
				/// Key name attribute of the trust list service.
				/// </summary>
				public const string InitialTrustList = "InitialTrustList";

				/// <summary>
				/// Default file name served for any reference to a shell page.
				/// </summary>
				public const string ShellPageDefaultFileName = "ShellPageDefault.html";

				/// <summary>
				/// Address of the default shell packageurl URI. QUASADEX cannot boot without a
				/// preset package that is dedicated to provide QUASADEX pages.
				/// </summary>
				public const string ShellPackageDefault = "bralera.homepage";

				/// <summary>
				/// The default branch selector for any reference to a any package by its
				/// product identifier.
				/// </summary>
				public const string DefaultPackageBranch = "master";

				/// <summary>
				/// The package catalog of documentation committee
				/// </summary>
				public const string DocumentationCatalogURI = "quasadex:storage:domain:documentation.bralera.com";

				/// <summary>
				/// The package catalog most shell pages documentation.
				/// </summary>
				public const string LocalTierCatalogURI = "quasadex:storage:domain:localtier.bralera.local";

				/// <summary>
				/// The service network port range used to allocate a listening port for
				/// all network services spawned by QUASADEX.
				/// </summary>
				public const int PortAllocationRangeStart = 37000;

				/// <summary>
				/// The service network port range used to allocate a listening port for
				/// all network services spawned by QUASADEX.
				/// </summary>
				public const int PortAllocationRangeEnd = 38000;

				/// <summary>
				/// The trust list signers.
				/// </summary>
				public const string TrustListSigners =
            "C6S7ZRKQGYLSNR3K6YWHHLRGLDDFUSJE";

				/// <summary>
				/// Default service identifier storage service (R2937-19).
				/// </summary>
				public const string StorageServiceIdentifier = "quasadex:storage:2937-19:default";

				/// <summary>
				/// Timeout in seconds for any HTTP request QUASADEX makes.
				/// </summary>
				public const double HttpClientDefaultCommandTimeout = 30;

				/// <summary>
				/// Testing capture ancohor prefix
				/// </summary>
				public const string TestingCaptureAnchorPrefix = "quasadex:testing:R3039-06:capture:";

				/// <summary>
				/// Testing build (xri) anchor prefix
				/// </summary>
				public const string TestingBuildAnchorPrefix = "quasadex:testing:R3039-08:build:";

				/// <summary>
				/// Default number of rows the shell attempts to read at any given time.
				/// </summary>
				public const int MailBoxReadDefaultRowCountLimit = 25;

				/// <summary>
				/// All QUASADEX session commands.
				/// </summary>
				public const string UrlSessionNamespace = "quasadex:session";

				/// <summary>
				/// All QUASADEX user commands.
				/// </summary>
				public const string UrlUserNamespace = "quasadex:user";

				/// <summary>
				/// All QUASADEX workspace commands.
				/// </summary>
				public const string UrlWorkspaceNamespace = "quasadex:workspace";
				
				/// <summary>
				/// Magic value that identifies every volume (media file) produced
				/// by QUASADEX.
				/// </summary>
				public static readonly Guid MediaHeaderMagic = 
					Guid.Parse("{A90805C2-BD5A-4B35-AE72-9B804ABF88D2}");

				/// <summary>
				/// Parts of this key make up the default registry key path.
				/// </summary>
				public static readonly string[] RegistryKeyParts = { "Software", "QUASADEX" };
    }
}
