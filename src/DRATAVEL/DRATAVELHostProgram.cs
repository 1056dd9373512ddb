/*
 * Runs a CUBE repository server as a console program or as a system service, driven by
 * command-line options, optional command files and a configuration file. Main takes the service
 * path when "--raas" is present and the shell path otherwise. The shell path builds one
 * DRATAVELHostProgram and calls Run, which parses the arguments, installs logging and network
 * hooks, and then runs each requested action in order. On Windows the service path hands its
 * arguments to CUBERepositoryService instead. Nearly every setting and server object sits in a
 * Lazy field whose Validate method reads other lazy properties, so each value is computed on first
 * read and then cached. Parsing must therefore finish before anything reads EffectiveParameters or
 * WorkingDirectory, and Dispose tears down only the servers that were actually created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Threading;
using DORLERIA.Security;
using DORLERIA.Security.Data;
using BRIVOTEC.MIF;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Security;
using BRIVOTEC.Security.Implementation;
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
using Communication.Diagnostics;
using Communication.Server.HTTP;
using Communication.Server.HTTP.Implementation.Server;
using MIF;
using Platform.Services;
using Platform.Services.Diagnostics;
using Security;
using Security.Context;
using Security.P4363;
using SQL2DB;
using SQL2DB.Diagnostics;
using Tools.Build;
using static Common.ObjectDebugFormatter;

namespace DRATAVEL
{
    /// <summary>
    /// Defines the command-line shell program to run a CUBE repository server,
    /// either as a foreground program or as a system service.
    /// </summary>
    internal class DRATAVELHostProgram 
        : StatefulObject
    {
        /// <summary>
        ///  Required default server log destination address.
        /// </summary>
        protected const string LogDestinationDefault = "https://logs.vendor.example:42102/";

        protected const string ProductName = "CUBE Repository Host Program";

        /// <summary>
        ///  Required default service name.
        /// </summary>
        public const string ServiceNameDefault = "cuho";

        /// <summary>
        ///  Program action.
        /// </summary>
        protected class ActionDescriptor
        {
            /// <summary>
            /// Pairs an action delegate with the action name exactly as the user typed it; Run uses
            /// the name only in its trace and failure messages.
            /// </summary>
            public ActionDescriptor(Action action, string name)
            {
                this.Action = action;
                this.Name = name;
            }

            public Action Action { get; }
            public string Name { get; }
        }

        /// <summary>
        ///  Program runtime audit.
        /// </summary>
        protected class RuntimeParameters
        {
            /// <summary>
            /// Filled by ValidateRuntimeParameters and printed in Run's startup trace, which
            /// appears when verbose or when running as a service.
            /// </summary>
            public string SoftwareVersion;
            public string OSVersion;
            public PlatformID Platform;
            public string FrameworkVersion;
        }

        /// <summary>
        /// Bit flags that ValidateProtocols combines and that StartServer and PrintStartupNotice
        /// test with "&amp;". Invalid is the first member and has no explicit value, so it is 0,
        /// and a setting that names neither protocol starts no listener. Both flags together give
        /// 3.
        /// </summary>
        public enum HostProtocol
        {
            Invalid,

            /// <summary>
            ///  CUBE over HTTPS.
            /// </summary>
            HTTPS = 0x01,

            /// <summary>
            ///  CRRP: CUBE Request-Response Protocol. (over TCP/IP)
            /// </summary>
            CRRP = 0x02
        }

        /// <summary>
        /// PROPERTIES AND INDEXERS
        /// </summary>
        protected ActionDescriptor[] Actions => this._actions.Value;
        /// <summary>
        /// Alias of ServiceName, so reading it resolves the effective parameters.
        /// ConfigureServerMIF passes it to the management manager as the program name.
        /// </summary>
        public string ApplicationName => this.ServiceName;
        protected VersatileCommandLineParser ArgumentParser => this._argumentparser.Value;
        public string BackupFileName => this._backupfilename.Value;
        public string CatalogName => this._catalogname.Value;
        /// <summary>
        /// Receives values from the option handlers and from "-p Name=Value". Any of its properties
        /// left null falls through to the configuration file in ValidateEffectiveParameters.
        /// </summary>
        protected CUBEConfigurationParameters CommandLineParameters { get; }
        /// <summary>
        /// Set by "-c". It is resolved against WorkingDirectory, with "default.config" used when it
        /// is null, and InstallService and RunSetup pass it on.
        /// </summary>
        public string ConfigurationFileName { get; set; }
        protected CUBEConfigurationParameters ConfigurationParameters => this._configurationparameters.Value;
        protected string ConnectionString => this._connectionstring.Value;
        public string DataDirectory => this._datadirectory.Value;
        public string DataSource => this._datasource.Value;
        /// <summary>
        /// Reading this builds and configures the HTTP server if it has not been created yet.
        /// </summary>
        internal DRATAVEL.Network.Abstract.IWebDispatcher Dispatcher => this.ServerHttp.Dispatcher;
        private DisposalContext Disposal { get; }
        public CUBEConfigurationParameters EffectiveParameters => this._effectiveparameters.Value;
        /// <summary>
        /// Same value as WorkingDirectory. Paths that ConvertFile or ConvertDirectory place on the
        /// install path therefore land under the working directory, not under the program's own
        /// folder.
        /// </summary>
        public string InstallationDirectory => this.WorkingDirectory;
        /// <summary>
        ///  Enables the user interface.
        /// </summary>
        public bool IsInteractive { get; set; }
        /// <summary>
        /// Set by ShellMain from its raas flag. It picks the default action, skips repository trust
        /// configuration, and makes RunInteractive refuse to run.
        /// </summary>
        internal bool IsRunningAsService { get; set; }
        protected bool IsUnix => OperatingSystemDetector.IsUnix;
        protected ILogFollower LogForwarder => this._logforwarder.Value;
        protected ILogFollower LogWriter => this._logwriter.Value;
        protected bool PromiscuousTls { get; set; }
        protected PfxProtectionService Protection => this._protectionservice.Value;
        protected HostProtocol Protocols => this._protocols.Value;
        /// <summary>
        /// Falls back to HostName when no repository name is configured. ValidateServerCubeNet
        /// builds the CUBE.NET credential file name from it.
        /// </summary>
        public string RepositoryName => this.EffectiveParameters.RepositoryName ?? this.EffectiveParameters.HostName;
        protected CUBE5122Server ServerCubeNet => this._cubenetserver.Value;
        public DRATAVELWebServer ServerHttp => this._serverhttp.Value;
        protected X509Certificate2 ServerCertificate => this._servercertificate.Value;
        public string ServiceName => this._servicename.Value;
        protected string ServiceDisplayName => "CUBE Repository Host";
        /// <summary>
        /// Starts unsignaled and is registered with Disposal in the constructor. On Unix,
        /// RunService blocks on it until something sets it.
        /// </summary>
        protected ManualResetEvent StopSignal { get; }
        public string WorkingDirectory => this._workingdirectory.Value;
        protected bool UseBlockDeviceDriver => true;

        /// <summary>
        /// PRIVATE AND PROTECTED FIELDS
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
        private readonly Lazy<HostProtocol> _protocols;
        private readonly Lazy<ILogFollower> _logwriter;
        private readonly Lazy<string> _backupfilename;
        private readonly Lazy<string> _datadirectory;
        /// <summary>
        /// FIFO of command-file names added by "-f". ParseCommandLine drains it after the program
        /// arguments, and a file may enqueue further files.
        /// </summary>
        private readonly Queue<string> _commandfiles;
        private readonly Lazy<string> _servicename;
        private readonly Lazy<string> _catalogname;
        private readonly Lazy<string> _datasource;
        private readonly Lazy<ActionDescriptor[]> _actions;
        /// <summary>
        /// Non-option arguments, kept in the order given. ValidateActions adds one default action
        /// when the list is empty.
        /// </summary>
        private readonly List<string> _givenactions;
        /// <summary>
        ///  Program working directory.
        /// </summary>
        private readonly Lazy<string> _workingdirectory;
        /// <summary>
        /// Last "-d" value seen during parsing. ValidateWorkingDirectory reads it once, so a value
        /// assigned after WorkingDirectory is first read has no effect.
        /// </summary>
        private string _givenworkdir;

        /// <summary>
        /// Only wires up factories: no configuration, certificate or server exists until its
        /// property is first read. The chain runs, for example, ServerHttp → ConfigureServer →
        /// EffectiveParameters → ConfigurationParameters → WorkingDirectory. A Lazy built this way
        /// caches an exception thrown by its factory, so a failed validation is rethrown on every
        /// later read.
        /// </summary>
        public DRATAVELHostProgram()
        {
            this.Disposal = new DisposalContext(true);
            this.CommandLineParameters = new CUBEConfigurationParameters();
            this.StopSignal = new ManualResetEvent(false);
            this.Disposal.AddDisposal(this.StopSignal);
            this._argumentparser = new Lazy<VersatileCommandLineParser>(ValidateArgumentParser);
            this._effectiveparameters = new Lazy<CUBEConfigurationParameters>(this.ValidateEffectiveParameters);
            this._configurationparameters = new Lazy<CUBEConfigurationParameters>(this.ValidateConfigurationParameters);
            this._protectionservice = new Lazy<PfxProtectionService>(ValidateProtectionService);
            this._datadirectory = new Lazy<string>(ValidateDataDirectory);
            this._serverhttp = new Lazy<DRATAVELWebServer>(ValidateServer);
            this._cubenetserver = new Lazy<CUBE5122Server>(ValidateServerCubeNet);
            this._connectionstring = new Lazy<string>(this.ValidateConnectionString);
            this._logforwarder = new Lazy<ILogFollower>(this.ValidateLogForwarder);
            this._logwriter = new Lazy<ILogFollower>(this.ValidateLogWriter);
            this._servercertificate = new Lazy<X509Certificate2>(ValidateServerCertificate);
            this._backupfilename = new Lazy<string>(this.ValidateBackupFileName);
            this._catalogname = new Lazy<string>(ValidateCatalogName);
            this._datasource = new Lazy<string>(ValidateDataSource);
            this._workingdirectory = new Lazy<string>(ValidateWorkingDirectory);
            this._commandfiles = new Queue<string>();
            this._givenactions = new List<string>();
            // ToArray makes the whole action list resolve on the first read of Actions, so an
            // unknown action name throws before any action runs.
            this._actions = new Lazy<ActionDescriptor[]>(() => this.ValidateActions().ToArray());
            this._servicename = new Lazy<string>(ValidateServiceName);
            this._protocols = new Lazy<HostProtocol>(ValidateProtocols);
        }

        protected bool Verbose { get; private set; }

        protected bool ShowValidation { get; set; }

        protected bool ShowConversion { get; set; }

        /// <summary>
        /// Writes an information entry to the default log context, with the message as header and
        /// the extra values as data. ShellMain connects that context to the console.
        /// </summary>
        protected void Print(string message, params object[] data)
        {
            Log.CreateInformation()
                .WithHeader(message)
                .WithData(data)
                .Submit();
        }

        /// <summary>
        /// Throws ApplicationException with the message when the condition is false; otherwise it
        /// does nothing.
        /// </summary>
        protected void Check(bool condition, string message)
        {
            if (!condition)
                throw new ApplicationException(message);
        }

        #region Configuration
        /// <summary>
        /// Level 1 ("-v", "-vi") turns on verbose and validation traces plus four class trace
        /// flags. Level 2 ("-ll") turns on verbose and the multi-line log format but leaves
        /// ShowValidation off. Any other level changes nothing. Option handlers run during parsing,
        /// so these flags are set before the lazy validators trace anything.
        /// </summary>
        protected void SetVerbosity(int level)
        {
            switch (level)
            {
                case 1:
                    this.Verbose = true;
                    this.ShowValidation = true;
                    ClassTrace.SetTrace(typeof(DRATAVELConfiguratorTraceFlag), true);
                    ClassTrace.SetTrace(typeof(DRATAVELConfiguratorStateTraceFlag), true);
                    ClassTrace.SetTrace(typeof(CUBEPublisherVerboseTraceFlag), true);
                    ClassTrace.SetTrace(typeof(ServiceInstallerVerboseTraceFlag), true);
                    break;
                case 2:
                    this.Verbose = true;
                    Log.DefaultFormat = LogPrinterFormat.MultiLine;
                    break;
            }

        }

        /// <summary>
        /// Runs right after parsing in Run, so the log writer and forwarder factories execute here.
        /// The configured TraceFlags are applied only inside the forwarder branch, so without a log
        /// destination they are ignored.
        /// </summary>
        private void InstallLogForwarder()
        {
            var localwriter = this.LogWriter;
            if (localwriter != null)
            {
                LogContext.Default.AddFollower(localwriter);
            }

            var forwarder = this.LogForwarder;

            if (forwarder != null)
            {
                LogContext.Default.AddFollower(forwarder);
                base.Trace(
                    this.Verbose,
                    $"M4630-08: log forwarding to {this.EffectiveParameters.LogDestination.Quote()} enabled:",
                    ToDebugString(this.EffectiveParameters));
                var traceflags = this.EffectiveParameters.TraceFlags;
                if (traceflags != null)
                {
                    // Splits on space, comma and semicolon and drops empty parts. For example,
                    // "http, sql;backup" yields "http", "sql" and "backup", each passed to
                    // EnableTrace.
                    var tags = from s in traceflags.Split(new[] { ' ', ',', ';' }, StringSplitOptions.RemoveEmptyEntries)
                               let p = s.Trim()
                               select p;
                    foreach (var tag in tags)
                    {
                        this.EnableTrace(tag);
                    }

                }

            }



        }

        /// <summary>
        /// Maps a trace tag to one or more class trace flags. Matching is exact and case-sensitive,
        /// so "HTTP" goes to the default branch. Called from "-t", "--devel" and the TraceFlags
        /// setting; an unknown tag only logs a warning and does not stop the program.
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
                // Sets ShowValidation, which gates the validation traces that the Validate methods
                // write.
                case "validation":
                    this.ShowValidation = true;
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
                case "developer-setup":
                    ClassTrace.SetTrace(typeof(DRATAVELIgnoreServiceRunningTraceFlag), true);
                    break;
                default:
                    // Treats an unrecognised tag as a type name and enables tracing for the type
                    // it resolves to, such as a trace-flag class name given with "-t".
                    if (PartialTypeResolver.TryResolve(tag, null, out Type tracetype))
                    {
                        this.Trace(true, "M4632-10: trace flag " + tracetype.Name.SQLIDQuote() + " enabled.");
                        ClassTrace.SetTrace(tracetype, true);
                    }
                    else
                    {
                        this.Warning(true, "W4630-09: trace option " + tag.Quote() + " was not supported.");
                    }

                    break;
            }
        }
        #endregion

        /**
         * COMMAND-LINE PROGRAM
         */
        private void SetWorkingDirectory(string argument)
        {
            // Only records the path; whether it exists is checked later, when WorkingDirectory is
            // first read.
            this._givenworkdir = argument;
        }
        /// <param name="arguments">Name=Value pair that assigns a property parameter.</param>
        /// <exception cref="ArgumentException">When the property is not supported.</exception>
        private void SetCommandProperty(string[] arguments)
        {
            // Receives the "-p" text split once on "=" with empty parts removed.
            // "ServiceName=cuho" gives ["ServiceName","cuho"], and "Key=a=b" gives the value
            // "a=b". "Key=" gives only ["Key"], so the value is null and the configuration-file
            // setting stays in effect. A bare "=" leaves an empty array, on which First throws.
            var attribute = arguments.First();
            var value = arguments.Skip(1).FirstOrDefault();

            // The property is looked up by name on CUBEConfigurationParameters. A name it does not
            // know ends parsing with an ArgumentException.
            if (this.CommandLineParameters.GetType().GetDataMember(attribute) is var propertyinfo && propertyinfo != null)
            {
                propertyinfo.SetValue(this.CommandLineParameters, value);
            }
            else
            {
                throw new ArgumentException($"E4630-10: property {attribute.Quote()} was not supported.");
            }
        }
        /// <summary>
        /// The file is queued, not read now, so that it is parsed only after all program arguments,
        /// in ParseCommandLine's second phase.
        /// </summary>
        private void SetCommandFile(string filename)
        {
            this._commandfiles.Enqueue(filename);
        }
        /// <summary>
        /// Registered as the parser's non-option rule, so every argument that is not an option is
        /// recorded here as an action name. Validation waits until Actions is read.
        /// </summary>
        private bool AddAction(string argument)
        {
            this._givenactions.Add(argument);
            return true;
        }

        /// <summary>
        /// NETWORK CONFIGURATION
        /// </summary>
        private void ConfigureNetwork()
        {
            // Changes process-wide ServicePointManager settings. Idle connections are dropped
            // after 10000 ms, and the server certificates of outgoing TLS connections are judged
            // by CertificateCheckOverride instead of the default check.
            ServicePointManager.MaxServicePointIdleTime = 10000;
            ServicePointManager.ServerCertificateValidationCallback = this.CertificateCheckOverride;
        }

        /// <summary>
        ///  Inject the CUBE security-infromation service as a trust provider for repository owner validation.
        /// </summary>
        private void ConfigureRepositoryTrust()
        {
            // Static hook used by RepositoryNameValidator. Run installs it only when the program
            // is not running as a service.
            RepositoryNameValidator.InquireCallback = this.RepositoryOwnerInquire;
        }

        /// <summary>
        /// Only logs a warning unless a ManagementDomain is configured. The management program name
        /// is the configured ServiceName or, when that is unset, "CUHO_" followed by the current
        /// UTC time in base 36, so each run without a service name gets a different name. The HTTP
        /// server is labelled "HTTPS" and registered as a source after MIF starts.
        /// </summary>
        private void ConfigureServerMIF(DRATAVELWebServer server)
        {
            var management = this.EffectiveParameters.ManagementDomain;

            if (management != null)
            {
                base.Trace(this.Verbose, $"R5182-06: using management domain {management.Quote()} ...");
                MIManager.Instance.ManagementDomainID = management;
                MIManager.Instance.ProgramName = this.ApplicationName;
                var cubemifname = this.EffectiveParameters.ServiceName ?? $"CUHO_{DateTimeEncoding.EncodeBase36(DateTime.UtcNow)}";
                DRATAVELMIF.ProgramName = cubemifname;

                base.Trace(this.Verbose, $"M5005-06: enable MIF support {cubemifname.Quote()} ...");
                DRATAVELMIF.Start();

                server.Label = "HTTPS";
                DRATAVELMIF.RegisterSource(server, server.Label);
            }
            else
            {
                base.Trace(this.Verbose, LogSeverity.Warning, "R5182-06: MIF is NOT enabled.");
            }
        }

        /// <summary>
        /// The web application directory is resolved against the working directory and created if
        /// missing; when it is blank, only a warning is logged. The cache directory defaults to "."
        /// resolved against DataDirectory, so with no setting the cache is the data directory
        /// itself, for example "/srv/data/.".
        /// </summary>
        private void ConfigureDirectories(DRATAVELWebServer server)
        {
            string localwebappdirectory = this.EffectiveParameters.LocalWebApplicationDirectory;
            if (localwebappdirectory != null && !string.IsNullOrWhiteSpace(localwebappdirectory))
                server.LocalWebApplicationDirectory = this.ConvertDirectory(localwebappdirectory, true, false, true);
            else
                this.Warning(this.Verbose, "W4830-03: local application directory was not specified.");
            string localcachedirectory = this.EffectiveParameters.LocalCacheDirectory ?? ".";
            server.LocalCacheDirectory = this.ConvertDirectory(localcachedirectory, true, false, false);
            this.Trace(
                this.ShowValidation,
                "M4735-08: using directories:",
                new { server.LocalWebApplicationDirectory, server.LocalCacheDirectory }.ToDebugString());
        }

        /// <summary>
        ///  Configures the repository's public-key certificate.
        /// </summary>
        private void ConfigureRepositoryCertificate(DRATAVELWebServer server)
        {
            // The certificate name is taken from RepositoryCertificate, then RepositoryName, then
            // HostName. A configured PfxPassword is applied only if the server has none yet. The
            // source receives the working directory, and client certificates become required. A
            // name the loader cannot turn into a source throws, and ConfigureServer collects that
            // as a step error.
            var effective = this.EffectiveParameters;
            var suppliedname = effective.RepositoryCertificate
                               ?? effective.RepositoryName
                               ?? effective.HostName;
            var source = HostCertificateLoader.ConvertCertificateSource(suppliedname);
            if (source != null)
            {
                if (server.PfxPassword == null && effective.PfxPassword is var plaintext && plaintext != null)
                {
                    server.PfxPassword = PasswordFactory.FromPlainText(plaintext);
                }

                source.WorkingDirectory = this.WorkingDirectory;
                server.RequireClientCertificate = true;
                server.SetCertificateSource(source);
                this.Trace(
                    this.ShowValidation,
                    "M4833-21: using repository certificate source:",
                    source.ToDebugString(),
                    this.WorkingDirectory);
            }
            else
            {
                throw new ArgumentException("W4830-04: repository certificate was not specified.");
            }
        }

        /// <summary>
        /// Both settings are optional: no address means IPAddress.Any (all interfaces), and no port
        /// means 4712. Text that does not parse, such as "10.0.0.x" for the address or "http" for
        /// the port, throws ArgumentException. The port is not range-checked here.
        /// </summary>
        private void ConfigureServerAddress(DRATAVELWebServer server)
        {
            var effective = this.EffectiveParameters;
            var ipaddressgiven = effective.RepositoryLocalIPAddress;
            if (ipaddressgiven != null)
            {
                if (IPAddress.TryParse(ipaddressgiven, out IPAddress iface))
                    server.Address = iface;
                else
                    throw new ArgumentException($"E4735-15: malformed parameter [RepositoryLocalIPAddress] value {ipaddressgiven.Quote()}.");
            }
            else
            {
                // Default is all interfaces.
                server.Address = IPAddress.Any;
            }
            var portgiven = effective.RepositoryLocalHttpPort;
            if (portgiven != null)
            {
                // Default tcp bind port, or explicitly specified.
                if (Int32.TryParse(portgiven, out Int32 httpport))
                    server.Port = httpport;
                else
                    throw new ArgumentException($"E4735-16: malformed port specification [RepositoryLocalHttpPort] value {portgiven.Quote()}.");
            }
            else
            {
                server.Port = 4712;
            }
        }

        /// <summary>
        /// HostName is always copied. The explicit server certificate is optional, but when present
        /// it must carry a private key; otherwise Check throws ApplicationException and the step
        /// fails.
        /// </summary>
        private void ConfigureServerHostCertificate(DRATAVELWebServer server)
        {
            server.HostName = this.EffectiveParameters.HostName;
            var cert = this.ServerCertificate;

            if (cert != null)
            {
                this.Check(cert.HasPrivateKey, "E5003-07: server certificate private key required.");
                server.RequireClientCertificate = true;
                server.ServerCertificate = cert;
            }
        }

        /// <summary>
        /// Reading these two properties runs their validators, which in turn resolve the data
        /// directory and the catalog name.
        /// </summary>
        private void ConfigureServerDatabase(DRATAVELWebServer server)
        {
            server.ConnectionString = this.ConnectionString;
            server.ActiveBackupMediaURL = this.BackupFileName;
        }

        private void ConfigureServerPermissions(DRATAVELWebServer server)
        {
            string supervisorgiven = this.EffectiveParameters.Supervisor;
            if (supervisorgiven != null)
            {
                server.SetSupervisorNames(supervisorgiven);
            }
        }

        /// <summary>
        /// Splitting keeps empty entries, so "a, b" gives "a", "" and "b". ConfigurePublisher later
        /// looks for one exact entry in this array.
        /// </summary>
        private void ConfigureServerServices(DRATAVELWebServer server)
        {
            string servicesgiven = this.EffectiveParameters.RepositoryServices;
            if (servicesgiven != null)
            {
                server.RepositoryServices = servicesgiven.Split(new[] { ' ', ',', ';' }).ToArray();
            }
        }

        /// <summary>
        /// Runs as the last step so that server.Security reflects the certificate source set
        /// earlier. A configured RepositoryName must equal the certificate's common name exactly,
        /// including case, and the certificate must have a private key.
        /// </summary>
        private void CheckServerSecurity(DRATAVELWebServer server)
        {
            var parameters = this.EffectiveParameters;
            var security = server.Security;
            if (security != null)
            {
                if (parameters.RepositoryName != null && parameters.RepositoryName != security.CommonName)
                {
                    throw new ApplicationException($"E4830-06: parameter [RepositoryName] does not match certificate, given {parameters.RepositoryName.Quote()}, expected {security.CommonName.Quote()}.");
                }

                if (!security.HasPrivateKey)
                {
                    throw new ApplicationException($"E5059-03: certificate {security.UserName.Quote()} has no associated private-key.");
                }

                this.Trace(
                    this.ShowValidation,
                    LogSeverity.Information,
                    $"M4830-05: using repository certificate {security.UserName.Quote()} ({security.KeyIdentifier.To20String()}):",
                    security.CertificateIdentifier,
                    security.ToDebugString());
            }
        }

        /// <summary>
        /// Runs every step even after one fails, collecting the exceptions so that one start
        /// reports all misconfigurations, then throws a single AggregateException. This runs inside
        /// the ServerHttp factory, so that exception is cached and rethrown on every later read of
        /// ServerHttp.
        /// </summary>
        private DRATAVELWebServer ConfigureServer(DRATAVELWebServer server)
        {
            var config = this.EffectiveParameters;
            var exceptions = new List<Exception>();

            // Assigned before the steps so that the certificate handling inside them can use the
            // shared protection service.
            server.Protection = this.Protection;

            Action<DRATAVELWebServer>[] configurationsteps =
                {
                    ConfigureServerMIF,
                    ConfigureRepositoryCertificate,
                    ConfigureServerHostCertificate,
                    ConfigureServerAddress,
                    ConfigureDirectories,
                    ConfigureServerDatabase,
                    ConfigureServerPermissions,
                    ConfigureServerServices,
                    CheckServerSecurity
                };

            base.Trace(this.Verbose, "M4630-05: configure server ...", ToDebugString(config));
            // One-based step number for the warning. A bad port, for example, is reported as
            // "configuration step 4", because ConfigureServerAddress is fourth in the list.
            var pass = 0;
            foreach (var cfgstep in configurationsteps)
            {
                ++pass;
                try
                {
                    cfgstep(server);
                }
                catch (Exception ex)
                {
                    this.Warning(this.Verbose, $"W4833-23: configuration step {pass} error: {ex.Message}", ex);
                    exceptions.Add(ex);
                }

            }

            if (exceptions.Any())
            {
                throw new AggregateException($"E4833-22: CUBE Repository Host configuration failed with {exceptions.Count} error(s).", exceptions);
            }

            return server;
        }



        /// <summary>
        /// Acts only when RepositoryServices contains the exact entry "cube/people-4981" and the
        /// dispatcher exposes a publisher. Initialization is awaited synchronously. Any failure is
        /// logged as a warning and swallowed, so the server keeps running without the publisher.
        /// </summary>
        private void ConfigurePublisher(DRATAVELWebServer server)
        {
            try
            {
                var services = server.RepositoryServices;

                if (services?.Contains("cube/people-4981") == true) // 4981 := CCFM publisher.
                {
                    ICUBE4981PublisherService publisher = server.Dispatcher.Publisher; // := Publisher plug-in.

                    if (publisher != null)
                    {
                        // The diagnostic shell is on only for the exact value "rsh", which "--rsh"
                        // sets on the command line.
                        publisher.EnableDiagnosticShell = this.EffectiveParameters.EnableDiagnosticShell == "rsh";

                        this.Trace(
                            this.Verbose,
                            $"M5027-10: using publisher [{publisher}] ...");
                        publisher.Initialize().Wait();
                        this.Trace(this.Verbose, "M5073-02: publisher initialization successful.");
                    }
                }
            }
            catch (Exception ex)
            {
                this.Warning(true, "W5073-01: publisher service initialization failed, ignored:", ex);
            }
        }


        #region Validate
        /// <summary>
        /// Starts the HTTP listener when the HTTPS flag is set and the CUBE.NET server when the
        /// CRRP flag is set. ServerCubeNet is built on ServerHttp's dispatcher, and
        /// ConfigurePublisher is called in every case. The HTTP server is therefore always built
        /// and configured here, even when only CRRP is started.
        /// </summary>
        private void StartServer()
        {
            if ((this.Protocols & HostProtocol.HTTPS) != 0)
            {
                this.ServerHttp.Start();
            }

            if ((this.Protocols & HostProtocol.CRRP) != 0)
            {
                this.Trace(this.Verbose, "R5122-04: enable CUBE.NET server ...");

                // Add prime CUBE.NET relay destinations before publishing this server's
                // management information in the next step.
                string netrelays = this.EffectiveParameters.CubeNetRelayEndpoints;
                if (netrelays != null)
                {
                    // Relay endpoints are split on space, comma and semicolon, with empty entries
                    // kept, and passed on as an object array.
                    object[] relayendpoints = netrelays.Split(new[] { ' ', ',', ';' });
                    this.ServerCubeNet.AddRelayEndpoints(relayendpoints);
                }        

                this.ServerCubeNet.Start();


                // Prime management data for installed network resources.
                var management = EffectiveParameters.ManagementDomain;
                if (management != null)
                {
                    this.Trace(this.Verbose, "R5182-06: enable CUBE.NET management information ...");
                    // The presenter is registered with Disposal, so Dispose stops it together with
                    // the other owned objects.
                    var mifpresenter = new CubeMifPresenter();
                    this.Disposal.AddDisposal(mifpresenter);
                    mifpresenter.Start();
                }
                
                
            }

            this.ConfigurePublisher(this.ServerHttp);
        }

        /// <summary>
        /// With no action given, the shell defaults to "help" and the service path to
        /// "run-service". Names match case-insensitively. "status" and "config" both print the
        /// configuration, and "uninstall" and "remove" are synonyms. "install run" yields
        /// InstallService followed by RunInteractive, and any unknown name throws
        /// ArgumentException.
        /// </summary>
        private IEnumerable<ActionDescriptor> ValidateActions()
        {
            if (!this._givenactions.Any())
            {
                if (!this.IsRunningAsService)
                    this._givenactions.Add("help");
                else
                    this._givenactions.Add("run-service");
            }

            foreach (var actionname in this._givenactions)
            {
                switch (actionname.ToLower())
                {
                    case "run":
                        yield return new ActionDescriptor(this.RunInteractive, actionname);
                        break;
                    case "run-service":
                        yield return new ActionDescriptor(this.RunService, actionname);
                        break;
                    case "install":
                        yield return new ActionDescriptor(this.InstallService, actionname);
                        break;
                    case "uninstall":
                    case "remove":
                        yield return new ActionDescriptor(this.UnInstallService, actionname);
                        break;
                    case "status":
                        yield return new ActionDescriptor(this.PrintConfig, actionname);
                        break;
                    case "help":
                        yield return new ActionDescriptor(this.PrintHelp, actionname);
                        break;
                    case "config":
                        yield return new ActionDescriptor(this.PrintConfig, actionname);
                        break;
                    case "setup":
                        yield return new ActionDescriptor(this.RunSetup, actionname);
                        break;
                    default:
                        throw new ArgumentException($"E4834-04: action {actionname.Quote()} was not supported.");
                }
            }
        }

        /// <summary>
        /// The directory comes from EffectiveParameters.GetDataDirectory. The volume is looked up
        /// only to name it in the trace, and DriveInfo throws if the path has no usable root.
        /// </summary>
        private string ValidateDataDirectory()
        {
            string datadirectory = this.EffectiveParameters.GetDataDirectory();
            var volume = new DriveInfo(Path.GetPathRoot(datadirectory));

            this.Trace(this.ShowValidation, $"M4735-06: using DATA directory {datadirectory.Quote()} on volume {volume.Name.Quote()}.");
            return datadirectory;
        }

        /// <summary>
        /// Creates a new server and runs every configuration step on it. _serverhttp caches the
        /// result, or the aggregated failure.
        /// </summary>
        private DRATAVELWebServer ValidateServer()
        {
            var server = new DRATAVELWebServer();
            return this.ConfigureServer(server);
        }


        /// <summary>
        /// Sets the process-wide default CUBE.NET credential file before the server is created.
        /// With working directory "/srv/cube" and repository name "repo1", it is
        /// "/srv/cube/repo1.pfx". Creating the server reads ServerHttp.Dispatcher, so this also
        /// builds and configures the HTTP server.
        /// </summary>
        private CUBE5122Server ValidateServerCubeNet()
        {
            var defaultcredentialfilename = Path.Combine(this.WorkingDirectory, this.RepositoryName) + ".pfx";
            NetworkAddressManager.Security.DefaultPfxFileName = defaultcredentialfilename;
            this.Trace(this.Verbose, $"R5168-14: using CUBE.NET credential {defaultcredentialfilename.Quote()}.");

            var relaystation = new CUBE5122Server(this.ServerHttp.Dispatcher);

            return relaystation;
        }

        /// <summary>
        /// The number passed to AddOptionRule matches how many values the handler reads: rules with
        /// 0 ignore their argument, and rules with 1 use a[0]. Handlers run while parsing, so later
        /// options override earlier ones; for example, "--logto X --log" ends with the default
        /// destination.
        /// </summary>
        private VersatileCommandLineParser ValidateArgumentParser()
        {
            var parser = new VersatileCommandLineParser();

            parser.AddOptionRule(0, @"-v|--verbose", _ => this.SetVerbosity(1));
            parser.AddOptionRule(0, @"-i|--interactive", _ => this.IsInteractive = true);
            parser.AddOptionRule(0, "-vi", _ => { this.IsInteractive = true; SetVerbosity(1); });
            parser.AddOptionRule(0, "-ll", _ => SetVerbosity(2));
            parser.AddOptionRule(1, "-s|--server", a => this.CommandLineParameters.RepositoryName = a[0]);
            parser.AddOptionRule(1, "-c|--configuration", a => this.ConfigurationFileName = a[0]);
            parser.AddOptionRule(1, "-u|--x509-cn", a => this.CommandLineParameters.RepositoryCertificate = a[0]);

            parser.AddOptionRule(1, "--logto", a => this.CommandLineParameters.LogDestination = a[0]);
            parser.AddOptionRule(0, "--log", _ => this.CommandLineParameters.LogDestination = LogDestinationDefault);

            parser.AddOptionRule(1, "-d|--directory", a => this.SetWorkingDirectory(a[0]));
            // Text after the first "=" stays intact, so a value may itself contain "=".
            parser.AddOptionRule(1, "-p|--property", a => this.SetCommandProperty(a[0].Split(new[] { '=' }, 2, StringSplitOptions.RemoveEmptyEntries)));
            parser.AddOptionRule(1, "-t|--trace", a => this.EnableTrace(a[0]));
            parser.AddOptionRule(1, "-f|--file", a => this.SetCommandFile(a[0]));

            parser.AddOptionRule(0, "--promtls", _ => this.PromiscuousTls = true);
            parser.AddOptionRule(0, "--rsh", _ => this.CommandLineParameters.EnableDiagnosticShell = "rsh");

            parser.AddOptionRule(0, "--R5170-08", _ => X4036PublicKeyInfo.EnableKeyCloning = true);

            parser.AddOptionRule(1, "--mid", e => CommandLineParameters.ManagementDomain = e[0]);

            parser.AddOptionRule(0, "--devel", e => EnableTrace("developer-setup"));

            // Registered last, so every argument that no option rule matches becomes an action
            // name through AddAction.
            parser.AddNonOptionRule(this.AddAction);
            /* 
             * Interprets unidentified program-arguments as actions.
             * An action is a task that is understood by this program.
             */
            return parser;
        }

        /// <summary>
        /// Path.Combine returns its second part unchanged when that part is rooted, so "-c
        /// /etc/cube.config" ignores the working directory. An existing file is loaded. A missing
        /// file named with "-c" throws FileNotFoundException, while a missing "default.config" just
        /// yields empty parameters.
        /// </summary>
        private CUBEConfigurationParameters ValidateConfigurationParameters()
        {
            var filename = Path.Combine(this.WorkingDirectory, this.ConfigurationFileName ?? "default.config");
            
            CUBEConfigurationParameters configfromfile;

            if (File.Exists(filename))
            {
                this.Trace(this.Verbose, $"M5183-07: loading configuration file {filename.Quote()} ...");
                configfromfile = CubeRepositoryConfigurationHelper.LoadConfigurationParameters(filename, true);
            }
            else if (this.ConfigurationFileName != null)
            {
                throw new FileNotFoundException($"E5183-07: specified configuration file {filename.Quote()} was not found.");
            }
            else
            {
                configfromfile = new CUBEConfigurationParameters();
            }

            return configfromfile;
        }

        /// <summary>
        /// Merges member by member, and the command line wins: "-s repo1" beats a file
        /// RepositoryName of "repo2". Only null counts as unset, so a value given as an empty
        /// string on the command line still overrides the file.
        /// </summary>
        private CUBEConfigurationParameters ValidateEffectiveParameters()
        {
            // Combine configuration from command-line, then configuration-file.
            // Command-line properties override configuration-file.
            var csa = this.ConfigurationParameters;
            var cla = this.CommandLineParameters;

            var effectiveconfig = new CUBEConfigurationParameters();
            var dataprops = typeof(CUBEConfigurationParameters).GetDataMembers();

            foreach (var prop in dataprops)
            {
                // Only the members returned by GetDataMembers are copied; any other property keeps
                // its default in the merged object.
                var value = prop.GetValue(cla) ?? prop.GetValue(csa);
                prop.SetValue(effectiveconfig, value);
            }

            // If not explicitly specified, default to main-program folder.
            effectiveconfig.WorkingDirectory = effectiveconfig.WorkingDirectory ?? this.WorkingDirectory;

            this.Trace(this.ShowValidation, "M4734-06: using effective parameters:", effectiveconfig.ToDebugString());

            return effectiveconfig;
        }

        /// <summary>
        /// The connection string is built from the effective parameters. The provider binding is
        /// resolved only to report it, but a failure to resolve it still stops validation with that
        /// exception.
        /// </summary>
        private string ValidateConnectionString()
        {
            var connectionstring = this.EffectiveParameters.GetConnectionString();
            var dbbinding = DbConnectionFactory.GetBinding(connectionstring);

            this.Trace(
                this.ShowValidation,
                $"M4630-06: using database provider {dbbinding.Provider.Quote()} connection:",
                ToDebugString(dbbinding));

            return connectionstring;
        }

        /// <summary>
        /// A configured DatabaseBackupFileName is resolved against DataDirectory unless it is
        /// rooted. Otherwise the name is the catalog name plus ".bup"; catalog "cube", for example,
        /// gives "&lt;DataDirectory&gt;/cube.bup".
        /// </summary>
        private string ValidateBackupFileName()
        {
            string fn;
            string fnfromconfigurationfile = this.EffectiveParameters.DatabaseBackupFileName;

            if (fnfromconfigurationfile != null)
            {
                fn = this.ConvertFile(fnfromconfigurationfile);
            }
            else
            {
                fn = this.ConvertFile(this.CatalogName + ".bup");
            }

            this.Trace(this.ShowValidation, $"R4724-01: using backup file {fn.Quote()}.");
            return fn;
        }

        /// <summary>
        /// Returns DatabaseCatalogName from the effective parameters, or null when it is not set.
        /// </summary>
        private string ValidateCatalogName()
        {
            string catalogname;
            var catalognamefromconfigurationfile = this.EffectiveParameters.DatabaseCatalogName;
            if (catalognamefromconfigurationfile != null)
            {
                catalogname = catalognamefromconfigurationfile;
            }
            else
            {
                catalogname = null;
            }

            this.Trace(this.ShowValidation, $"U4737-11: using database catalog {catalogname.Quote()}.");

            return catalogname;
        }

        /// <summary>
        /// Creates an HTTP log forwarder only when LogDestination is set, by "--logto", "--log" or
        /// the configuration file, and registers it as a log follower. Dispose disposes it if it
        /// implements IDisposable.
        /// </summary>
        private ILogFollower ValidateLogForwarder()
        {
            ILogFollower logforwarder = null;

            var given = this.EffectiveParameters.LogDestination;
            if (given != null)
            {
                logforwarder = new HttpLogMessageForwarder(given);
                LogContext.Default.AddFollower(logforwarder);
                this.Trace(
                    this.ShowValidation,
                    $"M4630-08: using log follower [{logforwarder}].");
            }

            return logforwarder;
        }

        /// <summary>
        /// The file is "log.&lt;ServiceName&gt;.txt" in LogDirectory or the working directory, for
        /// example "/srv/cube/log.cuho.txt" when neither name is set. Checked case by case, a
        /// writer is created only when PrimaryLogEnabled is "autotrace" (any case) and
        /// Log.AutoTrace is true. "disable", any other value and no value all leave file logging
        /// off.
        /// </summary>
        private ILogFollower ValidateLogWriter()
        {
            const bool default_write_log_files = false; // As default.

            string logdirectory;
            string logfilename;
            var configured = this.EffectiveParameters;
            ILogFollower localwriter = null;

            logdirectory = configured.LogDirectory ?? this.WorkingDirectory ?? Directory.GetCurrentDirectory();
            logfilename = configured.ServiceName ?? ServiceNameDefault;
            logfilename = "log." + logfilename + ".txt";
            logfilename = Path.Combine(logdirectory, logfilename);
            var writelog = true;

            if (configured.PrimaryLogEnabled is var switchon && switchon != null)
            {
                if ("autotrace".Equals(switchon, StringComparison.CurrentCultureIgnoreCase))
                {
                    writelog = Log.AutoTrace;
                }
                else if ("disable".Equals(switchon, StringComparison.CurrentCultureIgnoreCase))
                {
                    writelog = false;
                }
                else
                {
                    writelog = default_write_log_files;
                    this.Warning(true, $"W4728-05: ignored malformed configuration [PrimaryLogEnabled] value {switchon.Quote()}, enabled.");
                }
            }
            else
            {
                // Not specified explicitly.
                writelog = default_write_log_files;
            }

            if (writelog)
            {
                localwriter = new LocalFileLogWriter(logfilename);
                LogContext.Default.AddFollower(localwriter);
                this.Trace(
                    this.ShowValidation,
                    $"M4630-08: using log writer [{localwriter}] to {logfilename.Quote()}.");
            }

            return localwriter;
        }

        /// <summary>
        /// One instance, created on first use, is shared by the web server, certificate loading,
        /// setup, outgoing certificate checks and repository owner lookups.
        /// </summary>
        private PfxProtectionService ValidateProtectionService()
        {
            var service = new PfxProtectionService();
            return service;
        }

        /// <summary>
        /// A value ending in ".pfx" (case-sensitive) is treated as a file, resolved against
        /// DataDirectory unless rooted and opened with ServerCertificatePassword. Any other value
        /// is looked up in the machine certificate store by name and ServerCertificateHash. No
        /// value gives null and a warning, and ConfigureServerHostCertificate then sets no explicit
        /// server certificate.
        /// </summary>
        private X509Certificate2 ValidateServerCertificate()
        {
            X509Certificate2 certificate = null;
            var certificategiven = this.EffectiveParameters.ServerCertificate;

            if (!string.IsNullOrEmpty(certificategiven))
            {
                var credentialparameters = new CredentialParameters();
                if (certificategiven.EndsWith(".pfx"))
                {
                    credentialparameters.FileName = this.ConvertFile(certificategiven);
                    credentialparameters.Password = PasswordFactory.FromPlainText(this.EffectiveParameters.ServerCertificatePassword);
                }
                else
                {
                    credentialparameters.UseStore = true;
                    credentialparameters.UseMachineStore = true;
                    credentialparameters.CertHash = this.EffectiveParameters.ServerCertificateHash;
                    credentialparameters.Name = certificategiven;
                }

                ISecurityContext credential = this.Protection.OpenCredential(credentialparameters);
                certificate = credential.GetX509Certificate2(false);
            }

            if (certificate != null)
            {
                this.Trace(
                    this.ShowValidation,
                    LogSeverity.Information,
                    $"M4630-08: using server certificate {certificate.Subject.Quote()} digest {certificate.GetCertHashString()}.");
            }
            else
            {
                this.Warning(this.ShowValidation, "W4735-18: explicit server certificate was not specified.");
            }

            return certificate;
        }

        /// <summary>
        /// Defaults to "Database". A relative name is placed under DataDirectory, giving for
        /// example "&lt;DataDirectory&gt;/Database", and the directory is created if it is missing.
        /// </summary>
        private string ValidateDataSource()
        {
            var datasource = this.EffectiveParameters.DataSource ?? "Database";
            datasource = this.ConvertDirectory(datasource, true);
            this.Trace(this.ShowValidation, $"M4633-18: using data-source {datasource.Quote()}.");
            return datasource;
        }

        /// <summary>
        /// A "-d" path is made absolute against the current directory and must already exist,
        /// because it is never created; without "-d", the current directory is used. The
        /// configuration file, log file, credential file and install-path resolution all build on
        /// this value.
        /// </summary>
        private string ValidateWorkingDirectory()
        {
            string path;
            if (this._givenworkdir != null)
            {
                string folder = Path.GetFullPath(this._givenworkdir);
                if (!Directory.Exists(folder))
                {
                    throw new DirectoryNotFoundException($"E4632-07: CUBE host working-directory {folder.Quote()} was not found.");
                }

                path = folder;
            }
            else
            {
                path = Directory.GetCurrentDirectory();
            }

            this.Trace(this.ShowValidation, $"M4632-08: using working-directory {path.Quote()}.");
            return path;
        }

        /// <summary>
        /// In the non-Windows service path, ServiceMain adds "-p ServiceName=&lt;name&gt;", so the
        /// name given with "--service" overrides the configuration file. Otherwise "cuho" is the
        /// fallback.
        /// </summary>
        private string ValidateServiceName()
        {
            var servicename = this.EffectiveParameters.ServiceName ?? ServiceNameDefault;
            this.Trace(this.ShowValidation, $"U4980-03: using service-name {servicename.Quote()}.");
            return servicename;
        }

        /// <summary>
        /// Collects the assembly version, OS version string, platform id and runtime description
        /// for Run's startup trace.
        /// </summary>
        private RuntimeParameters ValidateRuntimeParameters()
        {
            var retval = new RuntimeParameters();
            retval.SoftwareVersion = this.GetType().Assembly.GetName().Version.ToString();
            retval.OSVersion = Environment.OSVersion.VersionString;
            retval.Platform = Environment.OSVersion.Platform;
            retval.FrameworkVersion = RuntimeInformation.FrameworkDescription;
            return retval;
        }

        /// <summary>
        /// Names are split on space, comma and semicolon and matched case-sensitively. No setting
        /// at all means "http" only, and "https;cube" gives HTTPS|CRRP = 3. A value naming none of
        /// http, https, cube or crrp, including an empty string, leaves Invalid, and StartServer
        /// then starts nothing.
        /// </summary>
        private HostProtocol ValidateProtocols()
        {
            var retval = HostProtocol.Invalid;

            var prot = this.EffectiveParameters.Protocols;

            // OrderedSet removes duplicates, so "http,http" counts once.
            var protocolsgiven = new OrderedSet<string>(prot?.Split(new[] { ' ', ',', ';' }) ?? Enumerable.Empty<string>());


            if (!protocolsgiven.Any())
            {
                protocolsgiven.Add("http");
            }

            if (protocolsgiven.Contains("http")
                || protocolsgiven.Contains("https"))
            {
                retval |= HostProtocol.HTTPS;
            }

            if (protocolsgiven.Contains("cube")
                || protocolsgiven.Contains("crrp"))
            {
                retval |= HostProtocol.CRRP;
            }

            return retval;
        }
        #endregion

        #region Conversion
        /// <summary>
        /// Rooted paths are kept. Relative ones go under the working directory when oninstallpath
        /// is set, and under DataDirectory otherwise. Existence is not checked: "cert.pfx" becomes
        /// "&lt;DataDirectory&gt;/cert.pfx" whether or not the file exists.
        /// </summary>
        private string ConvertFile(string argument, bool oninstallpath = false)
        {
            string path;
            if (Path.IsPathRooted(argument))
            {
                path = argument;
            }
            else if (oninstallpath)
            {
                path = Path.Combine(this.InstallationDirectory, argument);
            }
            else
            {
                path = Path.Combine(this.DataDirectory, argument);
            }

            this.Trace(this.ShowConversion, $"M4632-09: file {argument.Quote()} -> {path.Quote()}.");
            return path;
        }

        /// <summary>
        /// Null or empty input throws unless optional is set, in which case null is returned
        /// without a trace. Otherwise the path is resolved as in ConvertFile and must exist, or is
        /// created when createif is set; without createif, a missing directory throws
        /// DirectoryNotFoundException.
        /// </summary>
        private string ConvertDirectory(string argument, bool createif = false, bool optional = false, bool oninstallpath = false)
        {
            string path;

            if (string.IsNullOrEmpty(argument))
            {
                if (!optional)
                    throw new ArgumentException("E4734-08: directory argument required.");
                path = null;
            }
            else
            {
                if (Path.IsPathRooted(argument))
                {
                    path = argument;
                }
                else if (oninstallpath)
                {
                    path = Path.Combine(this.InstallationDirectory, argument);
                }
                else
                {
                    path = Path.Combine(this.DataDirectory, argument);
                }

                if (!Directory.Exists(path))
                {
                    if (createif)
                        Directory.CreateDirectory(path);
                    else
                        throw new DirectoryNotFoundException($"E4633-19: directory {path.Quote()} was not found.");
                }

                this.Trace(this.ShowConversion, $"M4632-09: directory {argument.Quote()} -> {path.Quote()}.");
            }

            return path;
        }
        #endregion

        #region Framework
        /// <summary>
        /// SERVICE AND APP MAIN
        /// </summary>
        /// <param name="args">Command-line arguments.</param>
        /// <returns>Exit code.</returns>
        public static int Main(string[] args)
        {
            // Object factory setup runs before any host object is created.
            ObjectFactorySetup.LoadAssemblies();
            ObjectFactorySetup.LoadOwnAssembly();
            ObjectFactorySetup.Install();

            int status;

            // Contains matches only the exact argument "--raas", and every occurrence is removed
            // before the arguments are passed on.
            if (args.Contains("--raas"))
            {
                status = ServiceMain(args.Where(a => a != "--raas").ToArray());
            }
            else
            {
                status = ShellMain(args);
            }
            return status;
        }

        /// <summary>
        /// 2023-07-30: change of a command-line syntax for ".NET service in Linux" i.e. RAAS and 
        /// service-installer plugin.
        /// 
        /// Command-line:
        /// $ DRATAVELHostProgram.exe --raas --service cuho --verbose -d ./MyDirectory
        /// </summary>
        /// <param name="args"></param>
        /// <returns></returns>
        private static int ServiceMain(string[] args)
        {
            // Command-line syntax: DRATAVELHostProgram.exe serviceaction... --service cuho [--configuration file]
            // This sets the program name i.e. service name.
            int status;
            
            // Splits off the "--service <name>" pair and passes the rest on: "--service cuho -v -d
            // ./X" gives the name "cuho" and the arguments "-v -d ./X". Without "--service", or
            // when it is the last argument, the name stays "cuho".
            List<string> subprogramargs = new List<string>();
            string servicename = ServiceNameDefault;
            // textir is 1 while arguments are copied and 2 when the next argument is the service
            // name. After the name it returns to 1, so a repeated "--service" keeps the last name.
            int textir = 1;
            foreach (var arg in args)
            {
                if (1 == textir)
                {
                    if (arg == "--service")
                        textir = 2;
                    else
                        subprogramargs.Add(arg);
                }
                else if (2 == textir)
                {
                    servicename = arg;
                    textir = 1;
                }
            }

            // On Windows the arguments and service name go to CUBERepositoryService.
            // ServiceBase.Run blocks until the service stops, after which the status is 0.
            if (OperatingSystemDetector.IsWindows)
            {
                var css = new CUBERepositoryService();
                css.Arguments = subprogramargs.ToArray();
                css.ServiceName = servicename;
                ServiceBase.Run(css);

                status = 0;
            }
            else
            {
                // On other systems the service runs in the foreground, and RunService waits on
                // StopSignal; the service name goes on as its ServiceName property.
                status = ShellMain(subprogramargs.Concat(new[] { "-p", "ServiceName=" + servicename }).ToArray(), true);
            }

            return status;
        }

        /// <summary>
        /// Shell entry point, also used by the non-Windows service path with raas set. The console
        /// follower is added before the host object exists, so messages from parsing and validation
        /// reach the console.
        /// </summary>
        private static int ShellMain(string[] args, bool raas=false)
        {
            LogContext.Default.AddFollower(new ConsoleLogFollower());

            int status;
            var repositoryhost = new DRATAVELHostProgram();
            repositoryhost.IsRunningAsService = raas;

            try
            {
                status = repositoryhost.Run(args);
            }
            catch (Exception ex)
            {
                Log.CreateError()
                    .WithHeader($"E4629-08: DRATAVEL Host Program failed:\n{ex.ToSummaryString()}")
                    .WithExceptionData(ex)
                    .Submit();

                // Any exception leaving Run, whether from configuration or a failed action, is
                // logged with its summary and reported as exit code 7; a normal run returns 0.
                status = 7;
            }
            finally
            {
                // Runs whether Run succeeded or threw, so every server that was created is
                // disposed.
                repositoryhost.Dispose();
            }

            return status;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Checks IsValueCreated so that disposal never builds a server just to dispose it. The
        /// CUBE.NET server goes first, then the HTTP server whose dispatcher it was built on, then
        /// the log forwarder, then the objects in Disposal such as StopSignal and the MIF
        /// presenter, and finally the base object.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (this._cubenetserver.IsValueCreated)
            {
                this.Trace(this.Verbose, $"M5123-07: disposing [{this._cubenetserver.Value}] ...");
                this._cubenetserver.Value.Dispose();
            }

            if (this._serverhttp.IsValueCreated)
            {
                this.Trace(this.Verbose, $"M4630-07: disposing [{this._serverhttp.Value}] ...");
                this._serverhttp.Value.Dispose();
            }

            // A null forwarder fails the "is IDisposable" test, so nothing is disposed here when
            // no log destination was set.
            if (this._logforwarder.IsValueCreated && this._logforwarder.Value is IDisposable fobject)
            {
                this.Trace(this.Verbose, $"M4630-07: disposing [{fobject}] ...");
                fobject.Dispose();
            }

            if (0 < this.Disposal.NumberOfObjects)
            {
                this.Trace(this.Verbose, $"M5182-08: disposing {this.Disposal.NumberOfObjects} object(s) ...");
                this.Disposal.Dispose();
            }

            base.Dispose(disposing);
            this.Trace(this.Verbose, "M4630-07: cleanup completed.");
        }
        #endregion

        #region Action
        /// <summary>
        /// Always returns 0, because every failure leaves as an exception.
        /// </summary>
        public int Run(string[] args)
        {
            int status = 0;

            var myassembly = this.GetType().Assembly;

            this.Print(
                "CUBE Repository Host Program, v" + myassembly.GetName().Version
                + " (" + myassembly.GetName().Name + ", " + (Environment.Is64BitProcess ? "64" : "32")
                + ", " + RuntimeInformation.FrameworkDescription + ", debug)\n ");

            // Parsing comes first because it fills CommandLineParameters, ConfigurationFileName
            // and the working-directory path that every lazy validator reads. An earlier read of
            // EffectiveParameters would cache a merge made without them.
            this.ParseCommandLine(args);
            this.InstallLogForwarder();
            this.ConfigureNetwork();

            CUBEConfigurationParameters config = this.EffectiveParameters;
            var toplevelapplicationname = config.ServiceName;
            // When set, the configured ServiceName becomes the log context's application name for
            // all later entries.
            if (toplevelapplicationname != null)
            {
                LogContext.Default.Application = toplevelapplicationname;
            }

            if (this.Verbose || this.IsRunningAsService)
            {
                Trace(
                    true,
                    $"M5027-09: CUBE repository host {(config.RepositoryName ?? config.HostName).Quote()} configuration:",
                    this.ValidateRuntimeParameters().ToDebugString(),
                    config.ToDebugString());
            }

            // Force instantiation of library/driver, to check if installed.
            var _ = LibraryInstaller.IsLibraryInstalled;

            if (!this.IsRunningAsService)
            {
                /*
                 * In a service context, provider trust is enforced by the underlying host service-connection
                 * operating system. In a command-line context, the server certificates are executed within
                 * the current username context. 
                 */
                this.ConfigureRepositoryTrust();
            }

            DbProviderDetector.Verbose = this.Verbose;
            // Driver detection runs before the loop below reads Actions, and reading Actions
            // validates every action name before the first action runs.
            DbProviderDetector.DetectDrivers();

            /*
            *  Task section.
            */
            foreach (var actiondescriptor in this.Actions)
            {
                try
                {
                    this.Trace(this.Verbose, $"M4843-06: action {actiondescriptor.Name.Quote()} ...");
                    actiondescriptor.Action();
                }
                catch (Exception ex)
                {
                    // A failed action is logged and rethrown, so no later action runs and
                    // ShellMain turns the failure into exit status 7.
                    this.Warning(true, $"E4383-05: action {actiondescriptor.Name.Quote()} failed:", ex);
                    throw ex.PreserveStackTrace();
                }
            }

            return status;
        }

        /// <summary>
        /// Without a console, ReadLine throws or returns null at once. In either case the process
        /// waits on Ctrl+C instead.
        /// </summary>
        private void RunInteractive()
        {
            // anonymous marks a run without a usable console. The server starts before the notice
            // is printed. "-i" or "-vi" hands control to CUBERepositoryShell; otherwise the method
            // returns on ENTER, and ShellMain then disposes the servers.
            var anonymous = false;

            if (this.IsRunningAsService)
            {
                throw new InvalidOperationException("E4834-15: CUBE repository cannot run interactive service.");
            }

            this.StartServer();
            this.PrintStartupNotice();

            /*
             * Interactive shell (REPL) or process wait.
             */
            if (this.IsInteractive)
            {
                new CUBERepositoryShell(this).Run();
            }
            else
            {
                try
                {
                    this.Print("M4985-24: server started, press ENTER-key to terminate ...");
                    if (null == Console.ReadLine()) anonymous = true;
                }
                catch (Exception ex)
                {
                    this.Warning(true, $"W4634-09: console unavailable, wait forever: {ex.Message}", ex);
                    anonymous = true;
                }

                if (anonymous)
                {
                    using (var signal = new ManualResetEvent(false))
                    {
                        Console.CancelKeyPress += delegate { signal.Set(); };
                        signal.WaitOne();
                    }
                }
            }
        }

        /// <summary>
        /// Lists one bullet line per enabled protocol, HTTPS first and then CUBE.NET. The host name
        /// is read from ServerHttp in every case.
        /// </summary>
        private void PrintStartupNotice()
        {
            var builder = new List<string>();

            if ((this.Protocols & HostProtocol.HTTPS) != 0)
            {
                builder.Add(this.ServerHttp.Location);
            }

            if ((this.Protocols & HostProtocol.CRRP) != 0)
            {
                builder.Add(this.ServerCubeNet.Location);
            }

            this.Print($"M4630-05: CUBE repository host {this.ServerHttp.HostName.Quote()} is listening on\n{builder.Select(l => " · " + l).ToSeparatorList("\n")}");
        }

        /// <summary>
        /// On Unix the call blocks on StopSignal, which keeps the process alive; on other platforms
        /// it returns right after the servers start.
        /// </summary>
        private void RunService()
        {
            this.Trace(this.Verbose, "M5003-02: repository server starting ...");
            this.StartServer();
            this.Trace(this.Verbose, $"M4630-05: repository server running on {this.ServerHttp.Location.Quote()} ...");

            if (this.IsUnix)
            {
                this.Trace(this.Verbose, "M4834-18: CUBE server waiting for STOP signal ...");
                this.StopSignal.WaitOne();
            }
        }

        /// <summary>
        /// Resolves the configurator type by name at run time, creates it with its default
        /// constructor, and gives it the working directory, the configuration file name and the
        /// shared protection service. A cancelled setup prints a message and returns normally.
        /// </summary>
        private void RunSetup()
        {
            var configuratortype = PartialTypeResolver.Resolve(
                "DRATAVEL.Setup.RALVERIOConfigurator");

            var configurator = (IRepositoryConfigurator) Activator.CreateInstance(configuratortype);

            this.Trace(this.Verbose, $"M5003-24: using configurator [{configurator}] ...");
            configurator.WorkingDirectory = this.WorkingDirectory;
            configurator.ConfigurationFileName = this.ConfigurationFileName;
            configurator.Protection = this.Protection;

            try
            {
                configurator.Start().Wait();
            }
            catch (Exception ex)
            {
                // Task.Wait reports failures wrapped in an AggregateException; the pruned
                // exception is the one tested for cancellation and rethrown otherwise.
                ex = ex.PruneToSignificant();

                if (ex is OperationCanceledException)
                {
                    this.Print("M4991-14: setup cancelled.");
                }
                else
                {
                    throw ex.PreserveStackTrace();
                }
            }
        }

        /// <summary>
        /// Builds the command line the service manager will run, in the form ServiceMain parses,
        /// for example "/opt/cuho/host --raas --service cuho -v -d /srv/cube -c site.config". On
        /// non-Unix systems the entry assembly's extension is changed to ".exe". The name comes
        /// from ServiceName, so "-p ServiceName=x" at install time names the service.
        /// </summary>
        private void InstallService()
        {
            string path = Assembly.GetEntryAssembly().Location;
            if (!OperatingSystemDetector.IsUnix)
            {
                path = Path.ChangeExtension(path, ".exe");
            }

            // Each path is passed through QuoteForCommandLine, so a directory containing spaces
            // stays one argument when ServiceMain later parses it.
            string servicecommandline =
                  this.QuoteForCommandLine(path)
                + (" --raas --service " + this.ServiceName)
                + " -v -d " + this.QuoteForCommandLine(this.WorkingDirectory);

            if (this.ConfigurationFileName is var configuration && configuration != null)
            {
                servicecommandline += " -c " + this.QuoteForCommandLine(configuration);
            }

            this.Trace(true, $"M4834-07: service command {servicecommandline.Quote()}.");

            IServiceInstaller installer = ServiceInstallerFactory.GetServiceInstaller();

            installer.InstallService(
                servicecommandline,
                this.ServiceName,
                this.ServiceDisplayName);

            this.Print($"M4980-05: service {this.ServiceName.Quote()} ({this.ServiceDisplayName}) installed.");
        }

        /// <summary>
        /// Removes the service registered under ServiceName, so the same name settings used at
        /// install time must be given again.
        /// </summary>
        private void UnInstallService()
        {
            IServiceInstaller installer = ServiceInstallerFactory.GetServiceInstaller();
            installer.UnInstallService(this.ServiceName);
        }

        /// <summary>
        /// Prints the embedded resource "cuho-help.txt" as one information entry; the stream and
        /// reader are disposed after reading.
        /// </summary>
        private void PrintHelp()
        {
            using (var stream = this.GetType().Assembly.GetResourceStream("cuho-help.txt"))
            {
                using (var reader = new StreamReader(stream))
                {
                    Log.Create(LogSeverity.Information)
                        .WithHeader(reader.ReadToEnd())
                        .Submit();
                }
            }
        }

        /// <summary>
        /// Prints the effective parameters and a version and platform summary. ProcessDirectory is
        /// the entry assembly's folder, or null when its Location is null.
        /// </summary>
        private void PrintConfig()
        {
            var entryassembly = Assembly.GetEntryAssembly();
            var location = entryassembly.Location;
            location = location == null ? null : Path.GetDirectoryName(location);
            this.Print(
                "M4980-04: program configuration:\n" + ToDebugString(this.EffectiveParameters));
            this.Print(
                "M5003-10: program version:\n" + ToDebugString(new
                {
                    SoftwareVersion = this.GetType().Assembly.GetName().Version,
                    SoftwareProductName = "CUBE Repository Host",
                    SoftwareFramework = RuntimeInformation.FrameworkDescription,
                    SoftwarePointerSize = Environment.Is64BitProcess ? 64 : 32,
                    OSPlatformId = Environment.OSVersion.Platform,
                    OSVersion = Environment.OSVersion.Version,
                    OSWindows = OperatingSystemDetector.IsWindows,
                    OSUnix = OperatingSystemDetector.IsUnix,
                    ProcessName = entryassembly.GetName().Name,
                    ProcessDirectory = location
                }));
        }
        #endregion

        /// <summary>
        /// Overrides the certificate check [ignoring the stock one].
        /// </summary>
        /// <param name="sender">The sender that runs this test.</param>
        /// <param name="certificate">The X.509 certificate.</param>
        /// <param name="chain">The associated certificate chain.</param>
        /// <param name="sslPolicyErrors">Known or unknown errors.</param>
        /// <returns>True if considered OK; False if not.</returns>
        private bool CertificateCheckOverride(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
        {
            // ConfigureNetwork installs this callback for outgoing TLS connections. A plain
            // X509Certificate is wrapped in an X509Certificate2, and the accept decision,
            // including how sslPolicyErrors count, is left to the protection service's validator
            // for SSL use.
            var cert = (certificate as X509Certificate2) ?? new X509Certificate2(certificate);
            bool accepted = this.Protection.Validator.ShouldAccept(DORLERIACertificateUsage.SecureSocketsLayer, cert, chain, sslPolicyErrors);
            return accepted;
        }

        private void ParseCommandLine(string[] args)
        {
            /*
            *  TWO-PHASE COMMAND LINE PROCESSING.
            *  First, program arguments.
            *  Second, arguments from command-files; may recursively reference more command-files.
            */
            int phase = 1;

            // Phase 1 parses the program arguments once. Phase 2 parses one queued command file
            // per pass until the queue is empty, and phase 0 ends the loop. Handlers run as
            // options are parsed, so options in files override earlier ones, and "-f" inside a
            // file appends to the queue, so files are handled in the order they were queued.
            while (0 < phase)
            {
                if (1 == phase)
                {
                    var nonhandledargs = this.ArgumentParser.Parse(args).ToArray();
                    phase = 2;
                }
                else if (2 == phase)
                {
                    // Note: the arguments sent to a command-file must be without syntahic quotes. 
                    if (0 < this._commandfiles.Count)
                    {
                        // Each file is read whole and parsed as one space-separated line.
                        var filename = this._commandfiles.Dequeue();
                        var input = this.ReadCommandFile(filename);
                        var commandfilenonhandledargs = this.ArgumentParser.Parse(input);
                        this.Check(commandfilenonhandledargs != null, "E4630-15: unhandled command file arguments: " + commandfilenonhandledargs.ToSeparatorList());
                    }
                    else
                    {
                        phase = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Collapses each whitespace run, newlines included, into one space: "-v\n  -s repo1\n"
        /// becomes "-v -s repo1 ". Nothing here handles quotes, so a value cannot contain spaces.
        /// </summary>
        private string ReadCommandFile(string filename)
        {
            var input = File.ReadAllText(filename);
            var s = new Regex(@"\s+").Replace(input, m => " ");

            return s;
        }

        /// <summary>
        /// Wraps the argument in double quotes when it contains any whitespace: C:\Program
        /// Files\cuho comes back quoted, while "/srv/cube" is unchanged.
        /// </summary>
        private string QuoteForCommandLine(string argument)
        {
            var clean = new Regex(@"\s").IsMatch(argument);
            if (clean)
                argument = "\"" + argument + "\"";

            return argument;
        }

        /// <summary>
        /// Called through RepositoryNameValidator.InquireCallback with a key identifier. An unknown
        /// key gives null, and a found credential is returned only if the validator accepts its end
        /// certificate for SSL use. Rejections are always logged as warnings; acceptances are
        /// logged only when verbose.
        /// </summary>
        private ISecurityContext RepositoryOwnerInquire(string keyid)
        {
            var credential = this.Protection.LookupCredential(keyid) as ISecurityContext;

            if (credential != null)
            {
                var shouldaccept = this.Protection.Validator.ShouldAccept(DORLERIACertificateUsage.SecureSocketsLayer, credential.EndCertificate);
                this.Trace(
                    !shouldaccept || this.Verbose,
                    shouldaccept ? LogSeverity.Information : LogSeverity.Warning,
                    "R5258-13: repository owner " + credential.UserName.Quote() + " trust check " + (shouldaccept ? "passed" : "rejected") + ".");
                return shouldaccept ? credential : null;
            }
            else
            {
                return null;
            }
        }
    }
}
