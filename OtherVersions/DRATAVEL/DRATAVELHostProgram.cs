/*
 * Runs a repository host process that serves over HTTPS and optionally the CUBE.NET protocol,
 * either from a shell or as an operating-system service. Main picks the service or shell entry,
 * and both end in Run. Run parses options and command files into CommandLineParameters, merges
 * them over a configuration file into EffectiveParameters, installs log followers and the outbound
 * TLS callback, then executes the named actions in order. Nearly every derived value is a Lazy
 * field whose Validate* factory reads other lazy properties, so the first read fixes the value for
 * the life of the object. All option parsing must therefore finish before EffectiveParameters is
 * first read.
 */
namespace DRATAVEL {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Net;
	using System.Net.Security;
	using System.Security.Cryptography.X509Certificates;
	using System.Reflection;
	using System.ServiceProcess;
	using System.Runtime.InteropServices;
	using System.Text.RegularExpressions;
	using System.Threading;

	using DORLERIA.Security;
	using DORLERIA.Security.Data;

	using BRIVOTEC.MIF;
	using BRIVOTEC.Network.Logical;
	using BRIVOTEC.Security.X4036;

	using DRATAVEL.Configuration;
	using DRATAVEL.Diagnostics;
	using DRATAVEL.MIF;
	using DRATAVEL.Network;
	using DRATAVEL.Publisher;
	using DRATAVEL.Security;
	using DRATAVEL.Setup;
	using DRATAVEL.Shell;

	using Common;
	using Common.Collections;
	using Common.Data;
	using Common.Logging;
	using Common.Stateful;

	using SQL2DB;
	using SQL2DB.Diagnostics;

	using Communication.Server.HTTP;
	using Platform.Services;

	using Tools.Build;
	using Communication.Server.HTTP.Implementation.Server;
	using Communication.Diagnostics;
	using TraceFlag=Common.TraceFlag;

	/// <summary>
	/// Host object created once per process by ShellMain and disposed in its finally block; its
	/// servers, log followers and paths are built on demand through the lazy properties below.
	/// </summary>
	internal class DRATAVELHostProgram
	: StatefulObject
	{
		/// <summary>
		/// Fallback service name, used when neither the command line nor the configuration file
		/// names a service; ServiceMain, ValidateServiceName and ValidateLogWriter all fall back to
		/// it.
		/// </summary>
		public const string ServiceNameDefault = "cuho";

		public string ApplicationName
		{
			get { return ServiceName; }
		}

		/// <summary>
		/// The first read runs ValidateActions over every collected action word, so any action word
		/// added after that read is ignored.
		/// </summary>
		protected DRATAVELHostProgram.ActionDescriptor[] Actions
		{
			get { return _actions.Value; }
		}

		protected VersatileCommandLineParser ArgumentParser
		{
			get { return _argumentparser.Value; }
		}

		public string BackupFileName
		{
			get { return _backupfilename.Value; }
		}

		public string CatalogName
		{
			get { return _catalogname.Value; }
		}

		/// <summary>
		/// Filled while options are parsed, including by -p name=value; its non-null members
		/// override the configuration file in ValidateEffectiveParameters.
		/// </summary>
		protected CUBEConfigurationParameters CommandLineParameters
		{
			get;
			private set;
		}

		/// <summary>
		/// Null means the optional "default.config"; a relative name is resolved against
		/// WorkingDirectory when ConfigurationParameters is first read.
		/// </summary>
		public string ConfigurationFileName { get; set; }

		protected CUBEConfigurationParameters ConfigurationParameters
		{
			get { return _configurationparameters.Value; }
		}

		protected string ConnectionString
		{
			get { return _connectionstring.Value; }
		}

		public string DataDirectory
		{
			get { return _datadirectory.Value; }
		}

		public string DataSource
		{
			get { return _datasource.Value; }
		}

		internal DRATAVEL.Network.Abstract.IWebDispatcher Dispatcher
		{
			get { return ServerHttp.Dispatcher; }
		}

		/// <summary>
		/// Owns objects that must be released with the host, here the stop event and any
		/// CubeMifPresenter started by StartServer.
		/// </summary>
		private DisposalContext Disposal
		{
			get;
			set;
		}

		/// <summary>
		/// Merged once and cached, so options parsed after the first read no longer change what the
		/// servers see.
		/// </summary>
		public CUBEConfigurationParameters EffectiveParameters
		{
			get { return _effectiveparameters.Value; }
		}

		/// <summary>
		/// Same directory as WorkingDirectory; ConvertFile and ConvertDirectory use it when called
		/// with oninstallpath set.
		/// </summary>
		public string InstallationDirectory
		{
			get { return WorkingDirectory; }
		}

		/// <summary>
		/// Set by -i; RunInteractive then hands control to the repository shell instead of waiting
		/// for ENTER.
		/// </summary>
		public bool IsInteractive
		{
			get;
			set;
		}

		/// <summary>
		/// Set from ShellMain's raas flag; it makes run-service the default action, makes the "run"
		/// action throw, and turns on the configuration trace in Run.
		/// </summary>
		internal bool IsRunningAsService
		{
			get;
			set;
		}

		protected bool IsUnix
		{
			get { return OperatingSystemDetector.IsUnix; }
		}

		protected ILogFollower LogForwarder
		{
			get { return _logforwarder.Value; }
		}

		protected ILogFollower LogWriter
		{
			get { return _logwriter.Value; }
		}

		protected bool PromiscuousTls
		{
			get;
			set;
		}

		protected PfxProtectionService Protection
		{
			get { return _protectionservice.Value; }
		}

		protected DRATAVELHostProgram.HostProtocol Protocols
		{
			get { return _protocols.Value; }
		}

		/// <summary>
		/// Falls back to HostName when no repository name is configured, e.g. HostName "h1" with no
		/// RepositoryName gives "h1".
		/// </summary>
		public string RepositoryName
		{
			get { return EffectiveParameters.RepositoryName ?? EffectiveParameters.HostName; }
		}

		protected CUBE5122Server ServerCubeNet
		{
			get { return _cubenetserver.Value; }
		}

		public DRATAVELWebServer ServerHttp
		{
			get { return _serverhttp.Value; }
		}

		protected X509Certificate2 ServerCertificate
		{
			get { return _servercertificate.Value; }
		}

		public string ServiceName
		{
			get { return _servicename.Value; }
		}

		protected string ServiceDisplayName
		{
			get { return "CUBE Repository Host"; }
		}

		/// <summary>
		/// RunService waits on this event under Unix; Disposal owns and closes it.
		/// </summary>
		protected ManualResetEvent StopSignal
		{
			get;
			private set;
		}

		public string WorkingDirectory
		{
			get { return _workingdirectory.Value; }
		}

		protected bool UseBlockDeviceDriver { get { return true; } }

		/// <summary>
		/// Only wires the lazy factories; nothing is read from disk or the network here, so work
		/// starts on the first property read.
		/// </summary>
		public DRATAVELHostProgram()
		{
			Disposal = new DisposalContext(true);

			CommandLineParameters = new CUBEConfigurationParameters();
			StopSignal = new ManualResetEvent(false);
			Disposal.AddDisposal(StopSignal);

			_argumentparser = new Lazy<VersatileCommandLineParser>(ValidateArgumentParser);
			_effectiveparameters = new Lazy<CUBEConfigurationParameters>(ValidateEffectiveParameters);
			_configurationparameters = new Lazy<CUBEConfigurationParameters>(ValidateConfigurationParameters);
			_protectionservice = new Lazy<PfxProtectionService>(ValidateProtectionService);
			_datadirectory = new Lazy<string>(ValidateDataDirectory);
			_serverhttp = new Lazy<DRATAVELWebServer>(ValidateServer);
			_cubenetserver = new Lazy<CUBE5122Server>(ValidateServerCubeNet);
			_connectionstring = new Lazy<string>(ValidateConnectionString);
			_logforwarder = new Lazy<ILogFollower>(ValidateLogForwarder);
			_logwriter = new Lazy<ILogFollower>(ValidateLogWriter);
			_servercertificate = new Lazy<X509Certificate2>(ValidateServerCertificate);
			_backupfilename = new Lazy<string>(ValidateBackupFileName);
			_catalogname = new Lazy<string>(ValidateCatalogName);
			_datasource = new Lazy<string>(ValidateDataSource);
			_workingdirectory = new Lazy<string>(ValidateWorkingDirectory);

			// Command files named by -f; ParseCommandLine drains this queue after the main
			// arguments.
			_commandfiles = new Queue<string>();
			_givenactions = new List<string>();
			// ValidateActions is an iterator, and ToArray drives it to the end, so an unsupported
			// action word throws before any action has run.
			_actions = new Lazy<ActionDescriptor[]>(() => ValidateActions().ToArray());
			_servicename = new Lazy<string>(ValidateServiceName);
			_protocols = new Lazy<DRATAVELHostProgram.HostProtocol>(ValidateProtocols);
		}

		protected bool Verbose { get; private set; }

		protected bool ShowValidation { get; set; }

		protected bool ShowConversion { get; set; }

		/// <summary>
		/// Always logs at Information severity, regardless of Verbose.
		/// </summary>
		protected void Print(string message, params object[] data)
		{
			Log.CreateInformation().WithHeader(message).WithData(data).Submit();
		}

		/// <summary>
		/// Throws ApplicationException carrying the message when the condition is false.
		/// </summary>
		protected void Check(bool condition, string message)
		{
			if (!condition) throw new ApplicationException(message);
		}

		/// <summary>
		/// Level 1 turns on validation output and several trace flags, level 2 switches the default
		/// log format to JSON, and both set Verbose. Any other level changes nothing; -v and -ll
		/// can be combined.
		/// </summary>
		protected void SetVerbosity(int level)
		{
			switch (level)
			{
				case 1:
					Verbose = true;
					ShowValidation = true;

					ClassTrace.SetTrace(typeof(DRATAVELConfiguratorTraceFlag), true);
					ClassTrace.SetTrace(typeof(DRATAVELConfiguratorStateTraceFlag), true);
					ClassTrace.SetTrace(typeof(CUBEPublisherVerboseTraceFlag), true);
					ClassTrace.SetTrace(typeof(Platform.Services.Diagnostics.ServiceInstallerVerboseTraceFlag), true);
					break;
				case 2:
					Verbose = true;
					Log.DefaultFormat = LogPrinterFormat.JSON;
					break;
			}
		}

		/// <summary>
		/// Reading LogWriter and LogForwarder runs their factories, which is also the first read of
		/// EffectiveParameters. Trace flags from the configuration are applied only when a log
		/// destination exists.
		/// </summary>
		private void InstallLogForwarder()
		{
			ILogFollower local;

			if (null != (local = LogWriter))
			{
				LogContext.Default.AddFollower(local);
			}

			if (null != (local = LogForwarder))
			{
				LogContext.Default.AddFollower(local);

				Trace(Verbose, "M4630-08: log forwarding to " + EffectiveParameters.LogDestination.Quote() + " enabled:", EffectiveParameters.ToDebugString());

				string traceflags;

				if (null != (traceflags = EffectiveParameters.TraceFlags))
				{
					// Tokens are separated by space, comma or semicolon with empty pieces dropped,
					// e.g. "http, sql;backup" yields http, sql and backup.
					var flags = from s in traceflags.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries) select s.Trim();

					foreach (var f in flags)
					{
						EnableTrace(f);
					}
				}
			}
		}

		/// <summary>
		/// Tags match case-sensitively, and "http" and "https" enable the same flags. Any other tag
		/// is resolved as a trace-flag type name through PartialTypeResolver; if that fails the
		/// host only logs a warning and carries on.
		/// </summary>
		public void EnableTrace(string tag)
		{
			switch (tag)
			{
				case "http":
				case "https":
					ClassTrace.SetTrace(typeof(HttpServerVerboseTraceFlag), true);
					ClassTrace.SetTrace(typeof(HttpServerWarningsTraceFlag), true);
					ClassTrace.SetTrace(typeof(HttpServerSummaryTraceFlag), true);
					break;
				case "server":
					ClassTrace.SetTrace(typeof(DRATAVELDispatcherVerboseTraceFlag), true);
					break;
				case "libdb":
					ClassTrace.SetTrace(typeof(EngineVerboseTraceFlag), true);
					ClassTrace.SetTrace(typeof(EngineInstallerTraceFlag), true);
					ClassTrace.SetTrace(typeof(EngineLogReaderTraceFlag), true);
					ClassTrace.SetTrace(typeof(LibraryBuilderTraceFlag), true);
					ClassTrace.SetTrace(typeof(EngineDebugBuildTraceFlag), true);
					ClassTrace.SetTrace(typeof(CompilerOutputTraceFlag), true);
					break;
				case "cube":
					ClassTrace.SetTrace(typeof(DRATAVELWebTaskIOTraceFlag), true);
					break;
				case "sql":
					ClassTrace.SetTrace(typeof(DRATAVELDatabaseSQLTraceFlag), true);
					break;
				// Only affects validations not yet evaluated, since each Validate* factory checks
				// ShowValidation once, when it runs.
				case "validation":
					ShowValidation = true;
					break;
				case "backup":
					ClassTrace.SetTrace(typeof(CUBE4711BackupFileVerboseTraceFlag), true);
					break;
				case "storage":
					ClassTrace.SetTrace(typeof(CUBE4711BackupFileVerboseTraceFlag), true);
					ClassTrace.SetTrace(typeof(CUBE4725StorageInstallerVerboseTraceFlag), true);
					ClassTrace.SetTrace(typeof(CUBE4725StorageInstallerEventsTraceFlag), true);
					break;
				case "network":
					ClassTrace.SetTrace(typeof(HttpServerWarningsTraceFlag), true);
					ClassTrace.SetTrace(typeof(CUBE5122VerboseTraceFlag), true);
					break;
				default:

					Type tf;

					// Lets any trace-flag type be named directly, for example by its class name,
					// when no shortcut tag above matches.
					if (PartialTypeResolver.TryResolve(tag, null, out tf))
					{
						Trace(true, "M4632-10: trace flag " + tf.Name.SQLIDQuote() + " enabled.");
						ClassTrace.SetTrace(tf, true);
					}
					else
					{
						Warning(true, "W4630-09: trace option " + tag.Quote() + " was not supported.");
					}

					break;
			}
			
		}

		/// <summary>
		/// Stores the raw -d value; ValidateWorkingDirectory resolves and checks it, so it counts
		/// only if set before WorkingDirectory is first read.
		/// </summary>
		private void SetWorkingDirectory(string argument)
		{
			_givenworkdir = argument;
		}

		/// <summary>
		/// The caller splits the argument at its first '=', so "-p HostName=a=b" sets HostName to
		/// "a=b". "-p HostName" without a value sets it to null, and an unknown member name throws
		/// ArgumentException.
		/// </summary>
		private void SetCommandProperty(string[] arguments)
		{
			var name = arguments.First();
			var value = arguments.Skip(1).FirstOrDefault();
			var property = CommandLineParameters.GetType().GetDataMember(name);

			if (property != null)
			{
				property.SetValue(CommandLineParameters, value);
			}
			else
			{
				throw new ArgumentException("E4630-10: property " + name.Quote() + " was not supported.");
			}
		}

		private void SetCommandFile(string filename)
		{
			_commandfiles.Enqueue(filename);
		}

		/// <summary>
		/// Collects action words in the order given; a repeated word runs again.
		/// </summary>
		private bool AddAction(string argument)
		{
			_givenactions.Add(argument);
			return true;
		}

		/// <summary>
		/// Sets a 10000 ms idle limit for pooled outgoing connections and routes validation of
		/// remote server certificates on outgoing requests through CertificateCheckOverride.
		/// </summary>
		private void ConfigureNetwork()
		{
			ServicePointManager.MaxServicePointIdleTime = 10000;
			ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(CertificateCheckOverride);
		}

		/// <summary>
		/// Management support starts only when a management domain is configured. Without a
		/// ServiceName, the program name gets a base-36 timestamp suffix, so each start registers
		/// under a different name.
		/// </summary>
		private void ConfigureServerMIF(DRATAVELWebServer server)
		{
			string progname;
			string mid = EffectiveParameters.ManagementDomain;

			if (null != mid)
			{
				Trace(Verbose, "R5182-06: using management domain " + mid.Quote() + " ...");
				global::MIF.MIManager.Instance.ManagementDomainID = mid;
				global::MIF.MIManager.Instance.ProgramName = ApplicationName;

				progname = EffectiveParameters.ServiceName ?? "CUHO_" + DateTimeEncoding.EncodeBase36(DateTime.UtcNow);
				DRATAVELMIF.ProgramName = progname;

				Trace(Verbose, "M5005-06: enable MIF support " + progname.Quote() + " ...");
				DRATAVELMIF.Start();

				server.Label = "HTTPS";
				DRATAVELMIF.RegisterSource(server, server.Label);
			}
			else
			{
				// Logs at Error severity but does not throw, so the remaining configuration steps
				// still run.
				Trace(Verbose, LogSeverity.Error, "R5182-06: MIF is NOT enabled.");
			}
		}

		/// <summary>
		/// The web application directory is resolved against the installation directory and created
		/// if missing. The cache directory defaults to ".", which resolves to DataDirectory itself.
		/// </summary>
		private void ConfigureDirectories(DRATAVELWebServer server)
		{
			string dir;

			if (!(string.IsNullOrWhiteSpace(dir = EffectiveParameters.LocalWebApplicationDirectory)))
			{
				server.LocalWebApplicationDirectory = ConvertDirectory(dir, createif: true, oninstallpath: true);
			}
			else
			{
				Warning(Verbose, "W4830-03: local application directory was not specified.");
			}

			dir = EffectiveParameters.LocalCacheDirectory ?? ".";
			server.LocalCacheDirectory = ConvertDirectory(dir, createif: true);

			Trace(ShowValidation, "M4735-08: using directories:",
				new { server.LocalWebApplicationDirectory, server.LocalCacheDirectory }.ToDebugString()
				);
		}

		/// <summary>
		/// The certificate source comes from RepositoryCertificate, else RepositoryName, else
		/// HostName. A PFX password from the parameters is used only when the server has none yet,
		/// and an unrecognised source makes this step throw.
		/// </summary>
		private void ConfigureRepositoryCertificate(DRATAVELWebServer server)
		{
			string location;
			var parameters = EffectiveParameters;

			location = parameters.RepositoryCertificate ?? parameters.RepositoryName ?? parameters.HostName;

			HostCertificateSource source;
			string password;

			if (null != (source = HostCertificateLoader.ConvertCertificateSource(location)))
			{
				if (null == server.PfxPassword && null != (password = parameters.PfxPassword))
				{
					server.PfxPassword = global::Security.PasswordFactory.FromPlainText(password);
				}

				source.WorkingDirectory = WorkingDirectory;

				server.RequireClientCertificate = true;
				server.SetCertificateSource(source);
				Trace(ShowValidation, "M4833-21: using repository certificate source:", source.ToDebugString(), WorkingDirectory);
			}
			else
			{
				throw new ArgumentException("W4830-04: repository certificate was not specified.");
			}
		}

		/// <summary>
		/// With nothing configured, the server binds to IPAddress.Any on port 4712. A value that
		/// does not parse, such as port "80a", throws ArgumentException; ConfigureServer collects
		/// it.
		/// </summary>
		private void ConfigureServerAddress(DRATAVELWebServer server)
		{
			var p = EffectiveParameters;
			string textipaddress;

			if (null != (textipaddress = p.RepositoryLocalIPAddress))
			{
				IPAddress ipaddress;

				if (IPAddress.TryParse(textipaddress, out ipaddress))
				{
					server.Address = ipaddress;
				}
				else
				{
					throw new ArgumentException("E4735-15: malformed parameter [RepositoryLocalIPAddress] value " + textipaddress.Quote() + ".");
				}
			}
			else
			{
				server.Address = IPAddress.Any;
			}

			string textport;
			int port;

			if (null != (textport = p.RepositoryLocalHttpPort))
			{
				if (int.TryParse(textport, out port))
				{
					server.Port = port;
				}
				else
				{
					throw new ArgumentException("E4735-16: malformed port specification [RepositoryLocalHttpPort] value " + textport.Quote() + ".");
				}
			}
			else
			{
				server.Port = 4712;
			}

		}

		/// <summary>
		/// HostName is copied even when no explicit server certificate is configured. A certificate
		/// without a private key makes Check throw.
		/// </summary>
		private void ConfigureServerHostCertificate(DRATAVELWebServer server)
		{
			server.HostName = EffectiveParameters.HostName;

			var cert = this.ServerCertificate;

			if (null != cert)
			{
				Check(cert.HasPrivateKey, "E5003-07: server certificate private key required.");
				server.RequireClientCertificate = true;
				server.ServerCertificate = cert;
			}
		}

		/// <summary>
		/// These are the first reads of ConnectionString and BackupFileName, so their factories,
		/// with their traces and any directory creation, run here.
		/// </summary>
		private void ConfigureServerDatabase(DRATAVELWebServer server)
		{
			server.ConnectionString = ConnectionString;
			server.ActiveBackupMediaURL = BackupFileName;
		}

		private void ConfigureServerPermissions(DRATAVELWebServer server)
		{
			string supervisors;

			if (null != (supervisors = EffectiveParameters.Supervisor))
			{
				server.SetSupervisorNames(supervisors);
			}
		}

		/// <summary>
		/// Empty pieces are kept by this split, e.g. "a, b" gives "a", "" and "b";
		/// ConfigurePublisher later looks for an exact entry.
		/// </summary>
		private void ConfigureServerServices(DRATAVELWebServer server)
		{
			string rawservices;

			if (null != (rawservices = EffectiveParameters.RepositoryServices))
			{
				server.RepositoryServices = rawservices
					.Split(' ', ',', ';')
					.ToArray()
					;
			}
		}

		/// <summary>
		/// Runs last, after ConfigureRepositoryCertificate has set the certificate source. It does
		/// nothing when server.Security is null.
		/// </summary>
		private void CheckServerSecurity(DRATAVELWebServer server)
		{
			var p = EffectiveParameters;
			var cert = server.Security;

			if (null != cert)
			{
				if (null != p.RepositoryName && p.RepositoryName != cert.CommonName)
				{
					throw new ApplicationException("E4830-06: parameter [RepositoryName] does not match certificate, given " + p.RepositoryName.Quote() + ", expected " + cert.CommonName.Quote() + ".");
				}

				if (!cert.HasPrivateKey)
				{
					throw new ApplicationException("E5059-03: certificate " + cert.UserName.Quote() + " has no associated private-key.");
				}

				Trace(ShowValidation, LogSeverity.Information,
					"M4830-05: using repository certificate " + cert.UserName.Quote()
					+ " (" + DigestFormatter.To20String(cert.KeyIdentifier) + "):",
					cert.CertificateIdentifier, cert.ToDebugString()
					);
			}
		}

		/// <summary>
		/// Every step runs even after one fails. Errors are logged with a 1-based step number, e.g.
		/// a bad port is step 4, and are thrown together as one AggregateException. Because this
		/// runs inside the _serverhttp factory, Lazy caches that exception, and later reads of
		/// ServerHttp throw it again.
		/// </summary>
		private DRATAVELWebServer ConfigureServer(DRATAVELWebServer server)
		{
			var parameters = EffectiveParameters;
			var exs = new List<Exception>();
			var steps = new[]
			{
				(Action<DRATAVELWebServer>)ConfigureServerMIF,
				(Action<DRATAVELWebServer>)ConfigureRepositoryCertificate,
				(Action<DRATAVELWebServer>)ConfigureServerHostCertificate,
				(Action<DRATAVELWebServer>)ConfigureServerAddress,
				(Action<DRATAVELWebServer>)ConfigureDirectories,
				(Action<DRATAVELWebServer>)ConfigureServerDatabase,
				(Action<DRATAVELWebServer>)ConfigureServerPermissions,
				(Action<DRATAVELWebServer>)ConfigureServerServices,
				(Action<DRATAVELWebServer>)CheckServerSecurity,
			};

			Trace(Verbose, "M4630-05: configure server ...", parameters.ToDebugString());

			var stepno = 0;

			foreach (var step in steps)
			{
				stepno++;

				try
				{
					step(server);
				}
				catch (Exception ex)
				{
					Warning(Verbose, "W4833-23: configuration step " + stepno + " error: " + ex.Message, ex);
					exs.Add(ex);
				}
			}
			if (exs.Any()) throw new AggregateException("E4833-22: CUBE Repository Host configuration failed with " + exs.Count + " error(s).", exs);

			return server;
		}

		/// <summary>
		/// The publisher is initialised only when the service list holds "cube/people-4981". It
		/// blocks on Initialize, and any failure is logged and swallowed so the host keeps running.
		/// </summary>
		private void ConfigurePublisher(DRATAVELWebServer server)
		{
			try
			{
				//(cube/people-4981) only
				if (server.RepositoryServices?.Contains("cube/people-4981") == true)
				{
					ICUBE4981PublisherService publisher;

					if (null != (publisher = server.Dispatcher.Publisher))
					{
						publisher.EnableDiagnosticShell = "rsh".Equals(EffectiveParameters.EnableDiagnosticShell);

						Trace(Verbose, "M5027-10: using publisher [" + publisher + "] ...");
						publisher.Initialize().Wait();
						Trace(Verbose, "M5073-02: publisher initialization successful.");
					}
				}
			}
			catch (Exception ex)
			{
				Warning(true, "W5073-01: publisher service initialization failed, ignored:", ex);
			}
		}

		/// <summary>
		/// Reads ServerHttp even when HTTPS is not selected, because the CUBE.NET server is built
		/// on its dispatcher and ConfigurePublisher needs it. The full HTTP configuration therefore
		/// always runs, but Start is called only for HTTPS.
		/// </summary>
		private void StartServer()
		{
			if ((Protocols & DRATAVELHostProgram.HostProtocol.HTTPS) != 0)
			{
				this.ServerHttp.Start();
			}

			if ((Protocols & DRATAVELHostProgram.HostProtocol.CUBENET) != 0)
			{
				Trace(Verbose, "R5122-04: enable CUBE.NET server ...");

				string textip;

				if (null != (textip = EffectiveParameters.CubeNetRelayEndpoints))
				{
					// Same space, comma or semicolon split as elsewhere, with empty pieces kept.
					var ips = textip.Split(' ', ',', ';');

					this.ServerCubeNet.AddRelayEndpoints(ips);
				}

				this.ServerCubeNet.Start();

				string mid;

				if (null != (mid = EffectiveParameters.ManagementDomain))
				{
					Trace(Verbose, "R5182-06: enable CUBE.NET management information ...");
					var presenter = new CubeMifPresenter();

					// Handed to Disposal so Dispose stops the presenter along with the host.
					Disposal.AddDisposal(presenter);
					presenter.Start();
				}
			}

			ConfigurePublisher(this.ServerHttp);
		}

		/// <summary>
		/// With no action word, adds "help" in a shell or "run-service" as a service. Words match
		/// case-insensitively, while each descriptor keeps the spelling as typed for log messages;
		/// "status" and "config" both print the configuration.
		/// </summary>
		private IEnumerable<DRATAVELHostProgram.ActionDescriptor> ValidateActions()
		{
			if (!_givenactions.Any())
			{
				//no action is given
				if (!IsRunningAsService) _givenactions.Add("help"); else _givenactions.Add("run-service");
			}

			foreach (var actionname in _givenactions)
			{
				var name = actionname.ToLower();

				switch (name)
				{
					case "run":
						yield return new ActionDescriptor(RunInteractive, actionname);
						break;
					case "run-service":
						yield return new ActionDescriptor(RunService, actionname);
						break;
					case "install":
						yield return new ActionDescriptor(InstallService, actionname);
						break;
					case "uninstall":
					case "remove":
						yield return new ActionDescriptor(UnInstallService, actionname);
						break;
					case "status":
						yield return new ActionDescriptor(PrintConfig, actionname);
						break;
					case "help":
						yield return new ActionDescriptor(PrintHelp, actionname);
						break;
					case "config":
						yield return new ActionDescriptor(PrintConfig, actionname);
						break;
					case "setup":
						yield return new ActionDescriptor(RunSetup, actionname);
						break;
					default:
						throw new ArgumentException("E4834-04: action " + actionname.Quote() + " was not supported.");
				}
			}
		}

		/// <summary>
		/// The DriveInfo is built only to name the volume in the trace message.
		/// </summary>
		private string ValidateDataDirectory()
		{
			string directory;
			var parameters = EffectiveParameters;

			directory = parameters.GetDataDirectory();

			var drive = new DriveInfo(Path.GetPathRoot(directory));

			Trace(ShowValidation, "M4735-06: using DATA directory " + directory.Quote() + " on volume " + drive.Name.Quote() + ".");
			return directory;
		}

		private DRATAVELWebServer ValidateServer()
		{
			return ConfigureServer(new DRATAVELWebServer());
		}

		/// <summary>
		/// Sets the static default PFX path before building the server, e.g. working directory
		/// /srv/host and repository "repo1" give /srv/host/repo1.pfx. Building on
		/// ServerHttp.Dispatcher forces the HTTP server configuration first.
		/// </summary>
		private CUBE5122Server ValidateServerCubeNet()
		{
			NetworkAddressManager.Security.DefaultPfxFileName = Path.Combine(WorkingDirectory, RepositoryName) + ".pfx";
			Trace(Verbose, "R5168-14: using CUBE.NET credential " + NetworkAddressManager.Security.DefaultPfxFileName.Quote() + ".");

			var server = new CUBE5122Server(this.ServerHttp.Dispatcher);
			return server;
		}

		/// <summary>
		/// The number in each rule matches how many values the handler reads: 0-rules ignore their
		/// argument, 1-rules read a[0]. Handlers run during parsing, so -v given before other
		/// options makes traces from -t appear at once.
		/// </summary>
		private VersatileCommandLineParser ValidateArgumentParser()
		{
			var parser = new VersatileCommandLineParser();

			parser.AddOptionRule(0, "-v|--verbose", _ => this.SetVerbosity(1));
			parser.AddOptionRule(0, "-i|--interactive", _ => this.IsInteractive = true);
			parser.AddOptionRule(0, "-ll", _ => this.SetVerbosity(2));

			parser.AddOptionRule(1, "-s|--server", a => CommandLineParameters.RepositoryName = a[0]);
			parser.AddOptionRule(1, "-c|--configuration", a => ConfigurationFileName = a[0]);
			parser.AddOptionRule(1, "-u|--x509-cn", a => CommandLineParameters.RepositoryCertificate = a[0]);
			parser.AddOptionRule(1, "--logto", a => CommandLineParameters.LogDestination = a[0]);
			parser.AddOptionRule(1, "-d|--directory", a => this.SetWorkingDirectory(a[0]));
			parser.AddOptionRule(1, "-p|--property", a => this.SetCommandProperty(a[0].Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)));
			parser.AddOptionRule(1, "-t|--trace", a => this.EnableTrace(a[0]));
			parser.AddOptionRule(1, "-f|--file", a => this.SetCommandFile(a[0]));

			parser.AddOptionRule(0, "--promtls", _ => PromiscuousTls = true);
			parser.AddOptionRule(0, "--rsh", _ => CommandLineParameters.EnableDiagnosticShell = "rsh");

			//enables cloned key-pairs to be visible
			parser.AddOptionRule(0, "--R5170-08", _ => X4036PublicKeyInfo.EnableKeyCloning = true);

			parser.AddOptionRule(1, "--mid", e => CommandLineParameters.ManagementDomain = e[0]);

			// Every non-option word becomes an action word.
			parser.AddNonOptionRule(a => this.AddAction(a));

			return parser;
		}

		/// <summary>
		/// A missing default.config yields empty parameters, while a missing file named by -c
		/// throws FileNotFoundException. The relative name is resolved against WorkingDirectory,
		/// which is fixed at its first read.
		/// </summary>
		private CUBEConfigurationParameters ValidateConfigurationParameters()
		{
			var filename = ConfigurationFileName ?? "default.config";

			filename = Path.Combine(WorkingDirectory, filename);

			CUBEConfigurationParameters parameters;

			if (File.Exists(filename))
			{
				Trace(Verbose, "M5183-07: loading configuration file " + filename.Quote() + " ...");
				parameters = CubeRepositoryConfigurationHelper.LoadConfigurationParameters(filename, required: true);
			}
			else if (ConfigurationFileName != null)
			{
				throw new FileNotFoundException("E5183-07: specified configuration file " + filename.Quote() + " was not found.");
			}
			else
			{
				parameters = new CUBEConfigurationParameters();
			}

			return parameters;
		}

		/// <summary>
		/// For each data member, a non-null command-line value wins over the file value. E.g.
		/// command-line RepositoryName "a", file RepositoryName "b" and file HostName "h" give
		/// RepositoryName "a" and HostName "h". A file value cannot be cleared from the command
		/// line.
		/// </summary>
		private CUBEConfigurationParameters ValidateEffectiveParameters()
		{
			object value;
			CUBEConfigurationParameters effective;
			CUBEConfigurationParameters conffile = ConfigurationParameters;
			CUBEConfigurationParameters cmdline = CommandLineParameters;

			effective = new CUBEConfigurationParameters();

			foreach (var p in typeof(CUBEConfigurationParameters).GetDataMembers())
			{
				value = p.GetValue(cmdline) ?? p.GetValue(conffile);
				p.SetValue(effective, value);
			}

			effective.WorkingDirectory = effective.WorkingDirectory ?? WorkingDirectory;

			Trace(ShowValidation, "M4734-06: using effective parameters:", effective.ToDebugString());
			return effective;
		}

		private string ValidateConnectionString()
		{
			string result;

			result = EffectiveParameters.GetConnectionString(createif: true);

			var binding = DbConnectionFactory.GetBinding(result);

			Trace(ShowValidation, "M4630-06: using database provider " + binding.Provider.Quote() + " connection:", binding.ToDebugString());
			return result;
		}

		/// <summary>
		/// Without DatabaseBackupFileName the name is CatalogName plus ".bup" under DataDirectory,
		/// e.g. catalog "main" gives DataDirectory/main.bup. A null catalog name gives just ".bup".
		/// </summary>
		private string ValidateBackupFileName()
		{
			string filename;
			string name;
			var parameters = EffectiveParameters;

			if (null != (name = parameters.DatabaseBackupFileName))
			{
				filename = ConvertFile(name);
			}
			else
			{
				filename = ConvertFile(CatalogName + ".bup");
			}

			Trace(ShowValidation, "R4724-01: using backup file " + filename.Quote() + ".");

			return filename;
		}

		/// <summary>
		/// Returns the configured catalog name, or null when none is given.
		/// </summary>
		private string ValidateCatalogName()
		{
			string name;
			var parameters = EffectiveParameters;

			if (null != (name = parameters.DatabaseCatalogName))
			{
				name = name;
			}
			else
			{
				name = null;
			}

			Trace(ShowValidation, "U4737-11: using database catalog " + name.Quote() + ".");

			return name;
		}

		/// <summary>
		/// Returns null when no LogDestination is set; InstallLogForwarder then skips the
		/// configured trace flags.
		/// </summary>
		private ILogFollower ValidateLogForwarder()
		{
			ILogFollower forwarder = null;

			string location;

			if (null != (location = EffectiveParameters.LogDestination))
			{
				forwarder = new HttpLogMessageForwarder(location);
				LogContext.Default.AddFollower(forwarder);
				Trace(ShowValidation, "M4630-08: using log follower [" + forwarder + "].");
			}

			return forwarder;
		}

		/// <summary>
		/// Always creates a writer. With ServiceName unset the file is "log." plus
		/// ServiceNameDefault plus ".txt", placed in LogDirectory or else the working directory.
		/// </summary>
		private ILogFollower ValidateLogWriter()
		{
			ILogFollower logwriter = null;
			string location;

			location = EffectiveParameters.LogDirectory ?? WorkingDirectory ?? Directory.GetCurrentDirectory();

			var filename = EffectiveParameters.ServiceName ?? ServiceNameDefault;

			filename = "log." + filename + ".txt";

			filename = Path.Combine(location, filename);

			logwriter = new LocalFileLogWriter(filename);
			LogContext.Default.AddFollower(logwriter);
			Trace(ShowValidation, "M4630-08: using log writer [" + logwriter + "] to " + filename.Quote() + ".");

			return logwriter;
		}

		private PfxProtectionService ValidateProtectionService()
		{
			var service = new PfxProtectionService();

			return service;
		}

		/// <summary>
		/// A name ending in ".pfx" (case-sensitive) is opened as a file relative to DataDirectory,
		/// using ServerCertificatePassword. Any other name is looked up in the machine store by
		/// hash and name. With no name it returns null and only logs a warning; it uses its own
		/// PfxProtectionService rather than Protection.
		/// </summary>
		private X509Certificate2 ValidateServerCertificate()
		{
			string servercertificate;
			X509Certificate2 sslcert = null;

			servercertificate = EffectiveParameters.ServerCertificate;

			if (!string.IsNullOrEmpty(servercertificate))
			{
				CredentialParameters parameters = new CredentialParameters();

				if (servercertificate.EndsWith(".pfx"))
				{
					parameters.FileName = ConvertFile(servercertificate);
					parameters.Password = global::Security.PasswordFactory.FromPlainText(EffectiveParameters.ServerCertificatePassword);
				}
				else
				{
					parameters.UseStore = true;
					parameters.UseMachineStore = true;

					parameters.CertHash = EffectiveParameters.ServerCertificateHash;
					parameters.Name = servercertificate;
				}

				var service = new PfxProtectionService();
				var credential = service.OpenCredential(parameters);

				sslcert = credential.GetX509Certificate2();
			}

			if (sslcert != null)
			{
				Trace(ShowValidation, LogSeverity.Information, "M4630-08: using server certificate " + sslcert.Subject.Quote() + " digest " + sslcert.GetCertHashString() + ".");
			}
			else
			{
				Warning(ShowValidation, "W4735-18: explicit server certificate was not specified.");
			}

			return sslcert;
		}

		/// <summary>
		/// Defaults to "Database" under DataDirectory and creates the directory if it is missing.
		/// </summary>
		private string ValidateDataSource()
		{
			var location = EffectiveParameters.DataSource ?? "Database";

			location = ConvertDirectory(location, createif: true);

			Trace(ShowValidation, "M4633-18: using data-source " + location.Quote() + ".");
			return location;
		}

		/// <summary>
		/// A relative -d path is resolved against the process's current directory and must already
		/// exist; without -d the current directory is used.
		/// </summary>
		private string ValidateWorkingDirectory()
		{
			string directory;

			if (null != _givenworkdir)
			{
				var fullpath = Path.GetFullPath(_givenworkdir);

				if (!Directory.Exists(fullpath))
				{
					throw new DirectoryNotFoundException("E4632-07: CUBE host working-directory " + fullpath.Quote() + " was not found.");
				}

				directory = fullpath;
			}
			else
			{
				directory = Directory.GetCurrentDirectory();
			}

			Trace(ShowValidation, "M4632-08: using working-directory " + directory.Quote() + ".");
			return directory;
		}

		private string ValidateServiceName()
		{
			var servicename = EffectiveParameters.ServiceName ?? ServiceNameDefault;
			Trace(ShowValidation, "U4980-03: using service-name " + servicename.Quote() + ".");
			return servicename;
		}

		/// <summary>
		/// Collected only for the startup configuration trace in Run.
		/// </summary>
		private DRATAVELHostProgram.RuntimeParameters ValidateRuntimeParameters()
		{
			DRATAVELHostProgram.RuntimeParameters parameters = new DRATAVELHostProgram.RuntimeParameters();

			parameters.SoftwareVersion = GetType().Assembly.GetName().Version.ToString();
			parameters.OSVersion = Environment.OSVersion.VersionString;
			parameters.Platform = Environment.OSVersion.Platform;

			return parameters;
		}

		/// <summary>
		/// With no Protocols value, "http" is assumed. "https cube" gives HTTPS|CUBENET, value 3.
		/// Tokens match exactly, so a value holding only unknown tokens such as "ftp" gives Invalid
		/// and no server is started.
		/// </summary>
		private DRATAVELHostProgram.HostProtocol ValidateProtocols()
		{
			HostProtocol protocols = DRATAVELHostProgram.HostProtocol.Invalid;

			var given = new OrderedSet<string>(EffectiveParameters.Protocols?.Split(' ', ',', ';') ?? Enumerable.Empty<string>());

			if (!given.Any()) given.Add("http");

			if (given.Contains("http") || given.Contains("https"))
			{
				protocols |= DRATAVELHostProgram.HostProtocol.HTTPS;
			}

			if (given.Contains("cube"))
			{
				protocols |= DRATAVELHostProgram.HostProtocol.CUBENET;
			}

			return protocols;
		}


		/// <summary>
		/// Bit flags combined by ValidateProtocols and tested with &amp; in StartServer and
		/// PrintStartupNotice.
		/// </summary>
		public enum HostProtocol
		{
			Invalid = 0,
			HTTPS = 1 << 0,
			CUBENET = 1 << 1
		}

		/// <summary>
		/// Rooted paths are kept as given; others are joined to the installation or data directory.
		/// E.g. "x.pfx" becomes DataDirectory/x.pfx. Existence is not checked.
		/// </summary>
		private string ConvertFile(string argument, bool oninstallpath = false)
		{
			string result;

			if (Path.IsPathRooted(argument))
			{
				result = argument;
			}
			else if (oninstallpath)
			{
				result = Path.Combine(InstallationDirectory, argument);
			}
			else
			{
				result = Path.Combine(DataDirectory, argument);
			}

			Trace(ShowConversion, "M4632-09: file " + argument.Quote() + " -> " + result.Quote() + ".");
			return result;
		}

		/// <summary>
		/// An empty argument throws unless optional, which returns null. A directory still missing
		/// after resolution is created when createif is set; otherwise it throws
		/// DirectoryNotFoundException.
		/// </summary>
		private string ConvertDirectory(string argument, bool createif = false, bool optional = false, bool oninstallpath = false)
		{
			string result;

			if (string.IsNullOrEmpty(argument))
			{
				if (optional)
				{
					result = null;
				}
				else
				{
					throw new ArgumentException("E4734-08: directory argument required.");
				}
			}
			else
			{
				if (Path.IsPathRooted(argument))
				{
					result = argument;
				}
				else if (oninstallpath)
				{
					result = Path.Combine(InstallationDirectory, argument);
				}
				else
				{
					result = Path.Combine(DataDirectory, argument);
				}

				if (!Directory.Exists(result))
				{
					if (createif)
					{
						Directory.CreateDirectory(result);
					}
					else
					{
						throw new DirectoryNotFoundException("E4633-19: directory " + result.Quote() + " was not found.");
					}
				}

				Trace(ShowConversion, "M4632-09: directory " + argument.Quote() + " -> " + result.Quote() + ".");
			}

			return result;
		}

		/// <summary>
		/// "--raas" anywhere in the arguments routes to ServiceMain with every "--raas" removed;
		/// all other runs go to ShellMain.
		/// </summary>
		public static int Main(string[] args)
		{
			ObjectFactorySetup.LoadAssemblies();
			ObjectFactorySetup.LoadOwnAssembly();
			ObjectFactorySetup.Install();

			int result;

			if (args.Contains("--raas"))
			{
				result = ServiceMain(args: args.Where(a => a != "--raas").ToArray());
			}
			else
			{
				result = ShellMain(args);
			}

			return result;
		}

		/// <summary>
		/// Removes "--service NAME" and keeps the rest, e.g. "--service repo -v -d /srv" gives
		/// service name "repo" and arguments "-v -d /srv". A trailing "--service" without a name
		/// keeps the default.
		/// </summary>
		private static int ServiceMain(string[] args)
		{
			int result;
			List<string> cargs = new List<string>();
			var servicename = ServiceNameDefault;
			int state = 1;

			foreach (var arg in args)
			{
				if (1 == state)
				{
					if (arg == "--service")
					{
						state = 2;
					}
					else
					{
						cargs.Add(arg);
					}
				}
				else if (state == 2)
				{
					servicename = arg;
					state = 1;
				}
			}

			// On Windows control passes to the service controller and 0 is returned; elsewhere the
			// shell path runs with raas set, so run-service is the default action.
			if (Common.OperatingSystemDetector.IsWindows)
			{
				var service = new CUBERepositoryService();

				service.Arguments = cargs.ToArray();
				service.ServiceName = servicename;
				ServiceBase.Run(service);
				result = 0;
			}
			else
			{
				result = ShellMain(cargs.ToArray(), raas: true);
			}

			return result;
		}

		/// <summary>
		/// The console follower is added before the host exists so early messages reach the
		/// console. Any exception ends in exit code 7, and Dispose runs in every case.
		/// </summary>
		private static int ShellMain(string[] args, bool raas = false)
		{
			LogContext.Default.AddFollower(new ConsoleLogFollower());

			int exitcode;
			var program = new DRATAVELHostProgram();

			program.IsRunningAsService = raas;

			try
			{
				exitcode = program.Run(args);
			}
			catch (Exception ex)
			{
				Log.CreateError().WithHeader("E4629-08: DRATAVEL Host Program failed:\n" + ex.ToSummaryString()).WithExceptionData(ex).Submit();
				exitcode = 7;
			}
			finally
			{
				program.Dispose();
			}

			return exitcode;
		}

		/// <summary>
		/// Only values already created are disposed, so disposal never builds a server. The order
		/// is: CUBE.NET server, HTTP server, log forwarder, then the Disposal context.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (_cubenetserver.IsValueCreated)
			{
				Trace(Verbose, "M5123-07: disposing [" + _cubenetserver.Value + "] ...");
				_cubenetserver.Value.Dispose();
			}

			if (_serverhttp.IsValueCreated)
			{
				Trace(Verbose, "M4630-07: disposing [" + _serverhttp.Value + "] ...");
				_serverhttp.Value.Dispose();
			}

			IDisposable iLogForwarder;

			if (_logforwarder.IsValueCreated && null != (iLogForwarder = (_logforwarder.Value as IDisposable)))
			{
				Trace(Verbose, "M4630-07: disposing [" + iLogForwarder + "] ...");
				iLogForwarder.Dispose();
			}

			if (0 < Disposal.NumberOfObjects)
			{
				Trace(Verbose, "M5182-08: disposing " + Disposal.NumberOfObjects + " object(s) ...");
				Disposal.Dispose();
			}

			base.Dispose(disposing);
			Trace(Verbose, "M4630-07: cleanup completed.");
		}

		/// <summary>
		/// Option parsing must come before InstallLogForwarder, whose reads fix
		/// EffectiveParameters. Actions run in order; the first failure is logged and rethrown,
		/// which skips the remaining actions. A normal return always gives 0.
		/// </summary>
		public int Run(string[] args)
		{
			int exitcode = 0;
			var applicationassembly = GetType().Assembly;

			Print("DRATAVEL Host Program, v" + applicationassembly.GetName().Version + " (" + applicationassembly.GetName().Name + ", " + ((Environment.Is64BitProcess ? "64" : "32")) + ", " + RuntimeInformation.FrameworkDescription + ", debug)\n ");
			ParseCommandLine(args);
			InstallLogForwarder();
			ConfigureNetwork();

			var config = EffectiveParameters;

			if (config.ServiceName != null)
			{
				LogContext.Default.Application = config.ServiceName;
			}

			if (Verbose || IsRunningAsService)
			{
				Trace(true, "M5027-09: CUBE repository host " + (config.RepositoryName ?? config.HostName).Quote() + " configuration:", ValidateRuntimeParameters().ToDebugString(), config.ToDebugString());
			}

			var libinstalled = SQL2DB.LibraryInstaller.IsLibraryInstalled;
			DbProviderDetector.Verbose = this.Verbose;
			DbProviderDetector.DetectDrivers();

			foreach (var action in this.Actions)
			{
				try
				{
					Trace(Verbose, "M4843-06: action " + action.Name.Quote() + " ...");
					action.Action();
				}
				catch (Exception ex)
				{
					Warning(true, "E4383-05: action " + action.Name.Quote() + " failed:", ex);
					throw ex.PreserveStackTrace();
				}
			}

			return exitcode;
		}

		/// <summary>
		/// Without a usable console, ReadLine throws or returns null, and the method then waits for Ctrl+C instead
		/// of exiting right away.
		/// </summary>
		private void RunInteractive()
		{
			bool ttyunavailable = false;

			// Rejected as a service because it waits on console input.
			if (IsRunningAsService)
			{
				throw new InvalidOperationException("E4834-15: CUBE repository cannot run interactive service.");
			}

			StartServer();
			PrintStartupNotice();

			// With -i the shell runs in place of the ENTER wait.
			if (this.IsInteractive)
			{
				var shell = new CUBERepositoryShell(this);
				shell.Run();
			}
			else
			{
				try
				{
					Print("M4985-24: server started, press ENTER-key to terminate ...");
					if (null == Console.ReadLine()) ttyunavailable = true;
				}
				catch (Exception ex)
				{
					Warning(true, "W4634-09: console unavailable, wait forever: " + ex.Message, ex);
					ttyunavailable = true;
				}

				if (ttyunavailable)
				{
					using (var signal = new ManualResetEvent(false))
					{
						Console.CancelKeyPress += (s, e) => { signal.Set(); };
						signal.WaitOne();
					}
				}
			}
		}

		/// <summary>
		/// Uses ServerHttp.HostName even when only CUBE.NET is enabled, which builds the HTTP
		/// server if it does not exist yet.
		/// </summary>
		private void PrintStartupNotice()
		{
			var localaddresses = new List<string>();

			if ((this.Protocols & HostProtocol.HTTPS) != 0)
			{
				localaddresses.Add(this.ServerHttp.Location);
			}

			if ((this.Protocols & HostProtocol.CUBENET) != 0)
			{
				localaddresses.Add(this.ServerCubeNet.Location);
			}
			
			Print("M4630-05: CUBE repository host " + this.ServerHttp.HostName.Quote() + " is listening on\n" + localaddresses.Select(l => " · " + l).ToSeparatorList("\n"));
		}

		/// <summary>
		/// Under Unix this blocks until StopSignal is set. Elsewhere it returns right after the
		/// servers start.
		/// </summary>
		private void RunService()
		{
			Trace(Verbose, "M5003-02: repository server starting ...");
			this.StartServer();
			Trace(Verbose, "M4630-05: repository server running on " + ServerHttp.Location.Quote() + " ...");
			if (this.IsUnix)
			{
				Trace(Verbose, "M4834-18: CUBE server waiting for STOP signal ...");
				this.StopSignal.WaitOne();
			}
		}

		/// <summary>
		/// The configurator type is resolved by name at run time. A cancelled setup prints a notice
		/// and returns normally, while other errors are rethrown after PruneToSignificant.
		/// </summary>
		private void RunSetup()
		{
			var configuratortype = PartialTypeResolver.Resolve("DRATAVEL.Setup.RALVERIOConfigurator");
			var configurator = (IRepositoryConfigurator)Activator.CreateInstance(configuratortype);

			Trace(Verbose, "M5003-24: using configurator [" + configurator + "] ...");

			configurator.WorkingDirectory = this.WorkingDirectory;
			configurator.ConfigurationFileName = this.ConfigurationFileName;

			try
			{
				configurator.Start().Wait();
			}
			catch (Exception ex)
			{
				ex = ex.PruneToSignificant();

				if (ex is OperationCanceledException)
				{
					Print("M4991-14: setup cancelled.");
				}
				else
				{
					throw ex.PreserveStackTrace();
				}
			}
		}

		/// <summary>
		/// Builds the command line the service will run: the entry assembly path, switched to
		/// ".exe" outside Unix, then "--raas --service NAME -v -d DIR", plus "-c FILE" when a file
		/// was given. A -c name stays relative and is resolved later against the -d directory.
		/// </summary>
		private void InstallService()
		{
			var location = System.Reflection.Assembly.GetEntryAssembly().Location;

			if (!OperatingSystemDetector.IsUnix)
			{
				location = Path.ChangeExtension(location, ".exe");
			}

			var commandline = QuoteForCommandLine(location) + " --raas --service " + this.ServiceName + " -v -d " + QuoteForCommandLine(this.WorkingDirectory);

			string configfile;

			if (null != (configfile = this.ConfigurationFileName))
			{
				commandline = commandline + " -c " + QuoteForCommandLine(configfile);
			}

			Trace(true, "M4834-07: service command " + commandline.Quote() + ".");

			var installer = ServiceInstallerFactory.GetServiceInstaller();

			installer.InstallService(commandline, this.ServiceName, this.ServiceDisplayName);

			Print("M4980-05: service " + this.ServiceName.Quote() + " (" + this.ServiceDisplayName + ") installed.");
		}

		private void UnInstallService()
		{
			var installer = ServiceInstallerFactory.GetServiceInstaller();
			installer.UnInstallService(ServiceName);
		}

		/// <summary>
		/// The help text is read from the embedded resource "cuho-help.txt" and logged as a single
		/// message.
		/// </summary>
		private void PrintHelp()
		{
			using (var resource = GetType().Assembly.GetResourceStream("cuho-help.txt"))
			using (var reader = new StreamReader(resource))
			{
				Log.Create(LogSeverity.Information).WithHeader(reader.ReadToEnd()).Submit();
			}
		}

		/// <summary>
		/// Shared by the "status" and "config" actions; it prints the merged parameters, then the
		/// runtime facts.
		/// </summary>
		private void PrintConfig()
		{
			var asm = System.Reflection.Assembly.GetEntryAssembly();

			string progDir = asm.Location;
			progDir = Path.GetDirectoryName(progDir);

			Print("M4980-04: program configuration:\n" + EffectiveParameters.ToDebugString());

			var runtimedebugver = new
			{
				Version = GetType().Assembly.GetName().Version,
				Program = "CUBE Repository Host",
				Framework = RuntimeInformation.FrameworkDescription,
				AddrBits = Environment.Is64BitProcess ? 64 : 32,
				RuntimePlatform = Environment.OSVersion.Platform,
				RuntimeVersion = Environment.OSVersion.Version,
				OsIsWindows = OperatingSystemDetector.IsWindows,
				OsIsUnix = OperatingSystemDetector.IsUnix,
				ExecutableName = asm.GetName().Name,
				ExecutablePath = progDir,
			};

			Print("M5003-10: program version:\n" + runtimedebugver.ToDebugString());
		}

		/// <summary>
		/// Converts the certificate to X509Certificate2 when needed and leaves the decision to the
		/// Protection validator, checking it as a client certificate. The first call creates the
		/// protection service.
		/// </summary>
		private bool CertificateCheckOverride(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			bool accept;

			var localcert = certificate as X509Certificate2 ?? new X509Certificate2(certificate);

			accept = this.Protection.Validator.ShouldAccept(DORLERIACertificateUsage.Client, localcert, chain, sslPolicyErrors);

			return accept;
		}

		/// <summary>
		/// State 1 parses the process arguments once, and anything unhandled there is dropped.
		/// State 2 parses queued command files in first-in order, and a -f inside a file queues
		/// another file, so the loop ends only when the queue is empty.
		/// </summary>
		private void ParseCommandLine(string[] args)
		{
			int state = 1;

			while (0 < state)
			{
				if (1 == state)
				{
					var unhandled = ArgumentParser.Parse(args).ToArray();

					state = 2;
				}
				else if (2 == state)
				{
					if (0 < _commandfiles.Count)
					{
						var file = _commandfiles.Dequeue();
						var cmdtext = ReadCommandFile(file);
						var unhandled = ArgumentParser.Parse(cmdtext);
						Check(unhandled != null, "E4630-15: unhandled command file arguments: " + unhandled.ToSeparatorList());
					}
					else
					{
						state = 0;
					}
				}
			}
		}

		/// <summary>
		/// Each run of whitespace, line breaks included, becomes one space, e.g. "-v\n  -d /srv\n"
		/// gives "-v -d /srv ".
		/// </summary>
		private string ReadCommandFile(string filename)
		{
			string text = File.ReadAllText(filename);
			var flat = new Regex("\\s+").Replace(text, m => " ");

			return flat;
		}

		/// <summary>
		/// Wraps the argument in double quotes only when it contains whitespace, e.g. C:\My Dir
		/// becomes "C:\My Dir".
		/// </summary>
		private string QuoteForCommandLine(string argument)
		{
			if (new Regex("\\s").IsMatch(argument))
			{
				argument = "\"" + argument + "\"";
			}
			return argument;
		}

		/// <summary>
		/// Pairs an action with the word that selected it, for log and error messages.
		/// </summary>
		protected class ActionDescriptor
		{
			public Action Action { get; private set; }
			public string Name { get; private set; }

			public ActionDescriptor(Action action, string name)
			{
				this.Action = action;
				this.Name = name;
			}
		}

		protected class RuntimeParameters
		{
			public string SoftwareVersion;
			public string OSVersion;
			public PlatformID Platform;
		}

		/// <summary>
		/// Each Lazy uses the default thread-safe mode, so its factory runs at most once and a
		/// thrown exception is cached and rethrown on later reads.
		/// </summary>
		private readonly Lazy<VersatileCommandLineParser> _argumentparser;
		private readonly Lazy<CUBEConfigurationParameters> _effectiveparameters;
		private readonly Lazy<CUBEConfigurationParameters> _configurationparameters;
		private readonly Lazy<PfxProtectionService> _protectionservice;
		private readonly Lazy<X509Certificate2> _servercertificate;
		private readonly Lazy<CUBE5122Server> _cubenetserver;
		private readonly Lazy<DRATAVELWebServer> _serverhttp;
		private readonly Lazy<ILogFollower> _logforwarder;
		private readonly Lazy<string> _connectionstring;
		private readonly Lazy<DRATAVELHostProgram.HostProtocol> _protocols;
		private readonly Lazy<ILogFollower> _logwriter;
		private readonly Lazy<string> _backupfilename;
		private readonly Lazy<string> _datadirectory;
		private readonly Queue<string> _commandfiles;
		private readonly Lazy<string> _servicename;
		private readonly Lazy<string> _catalogname;
		private readonly Lazy<string> _datasource;
		private readonly Lazy<DRATAVELHostProgram.ActionDescriptor[]> _actions;
		private readonly List<string> _givenactions;
		private readonly Lazy<string> _workingdirectory;
		/// <summary>
		/// Null until -d is parsed; it is read only by ValidateWorkingDirectory.
		/// </summary>
		private string _givenworkdir;
	}
}
