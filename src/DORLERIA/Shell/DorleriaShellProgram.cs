using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using DORLERIA.Collections;
using DORLERIA.Configuration;
using DORLERIA.Diagnostics;
using DORLERIA.Drivers.CUBE.Abstract;
using DORLERIA.FileSystems;
using DORLERIA.Management;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Drivers.WinFSP;
using DORLERIA.Shell.Model;
using DORLERIA.Shell.Abstract;
using DORLERIA.Web.DAV;
using Common;
using Common.Data;
using Common.Logging;
using Communication.Client.WebSocket;
using Communication.Server.RSH4581;
using BRIVOTEC.Consensus.Client;
using BRIVOTEC.Network.Logical;
using BRIVOTEC.Network.Logical.Data;
using MIF.Diagnostics;
using SQL2DB;
using Security.Context;
using Security.P4363;
using CubeNameValidator = DRATAVEL.Security.RepositoryNameValidator;

namespace DORLERIA.Shell
{
    public class DORLERIAShellProgram : MarshalByRefObject, IDisposable
    {
        private readonly HashSet<string> _certspassed = new HashSet<string>();
        private readonly Lazy<VersatileCommandLineParser> _commandlineparser;
        private readonly Lazy<Commands.CommandParser> _commandparser;
        private readonly Lazy<ICollectionManager> _workspace;
        private readonly Lazy<DORLERIAShellParameters> _configurationparameters;
        private readonly Lazy<DORLERIAShellParameters> _parameters;
        private readonly DORLERIAShellParameters _clp;
        private Lazy<IRepositoryLocator> _defaultrepository;
        private IRepositoryLocator _homerepository;
        private readonly Lazy<LocalFileSystemProjector> _localfs;
        private IFileSystemProjector _selectedfs; // non-singleton fs
        private Lazy<IFileSystemProjector> _fs;
        private Lazy<ISecurityContext> _security;
        private ShellSecurityParameters _secpar;
        private ISecurityContext _givensecurity;
        private readonly Lazy<AONDAVWebServer> _server;
        private readonly Lazy<X509Certificate2> _scert;
        private X509Certificate2 _argcert;
        private readonly Lazy<ILogFollower> _logforwarder;
        private readonly Lazy<string> _logdestination;
        private IAONProtectionService _givenprotection;
        private readonly Lazy<IAONProtectionService> _protection;
        private readonly Lazy<ICertificateManager> _certificates;
        private readonly Lazy<string> _containerlocation;
        private string _givencontainerlocation;
        private RemoteShellServer _rshserver;
        private readonly Lazy<bool> _isinstalled;
        private readonly Lazy<string> _projectdirectory;
        private readonly Lazy<LibraryStatus> _libdbstatus;
        private LogSeverity _baseseverity;
        private bool _isverbose;
        private readonly Lazy<string> _programname;
        private readonly Lazy<WinFSPServiceManager> _fspmanager;
        private readonly Lazy<System.Net.IPAddress> _serveraddress;
        private readonly Lazy<string> _configurationfile;
        private string _givenconfigurationfile;
        private readonly Lazy<string> _workingdirectory;
        private string _givenworkingdirectory;
        private bool _showcleanup;
        private int _id;

        public bool AutoLogin
        {
            get;
            set;
        }

        public bool AutoMount
        {
            get;
            set;
        }


        public DORLERIAShellProgram()
        {
            _id = ObjectNumberFactory.GetNextID();
            DORLERIAConfiguration.Reset();

            StopSignal = new ManualResetEvent(false);
            _commandlineparser = new Lazy<VersatileCommandLineParser>(ValidateCommandLineParser);
            _commandparser = new Lazy<Commands.CommandParser>(() => new Commands.CommandParser());
            _workspace = new Lazy<ICollectionManager>(ValidateWorkspace);
            _parameters = new Lazy<DORLERIAShellParameters>(ValidateParameters);
            _configurationparameters = new Lazy<DORLERIAShellParameters>(ValidateConfigurationParameters);
            _certificates = new Lazy<ICertificateManager>(ValidateCertificateManager);
            _fspmanager = new Lazy<WinFSPServiceManager>(ValidateFspServiceManager);
            _scert = new Lazy<X509Certificate2>(ValidateServerCertificate);
            _logforwarder = new Lazy<ILogFollower>(ValidateLogForwarder);
            _projectdirectory = new Lazy<string>(ValidateProjectDirectory);
            _serveraddress = new Lazy<System.Net.IPAddress>(ValidateServerAddress);
            _libdbstatus = new Lazy<LibraryStatus>(ValidateLIBDBStatus);
            _programname = new Lazy<string>(ValidateProgramName);
            _server = new Lazy<AONDAVWebServer>(ValidateServer);
            _configurationfile = new Lazy<string>(ValidateConfigurationFile);
            _workingdirectory = new Lazy<string>(ValdidateWorkingDirectory);
            _clp = new DORLERIAShellParameters();
            _localfs = new Lazy<LocalFileSystemProjector>(ValidateLocalFileSystem);
            _protection = new Lazy<IAONProtectionService>(ValidateProtectionService);
            _containerlocation = new Lazy<string>(ValidationContainerLocation);
            _isinstalled = new Lazy<bool>(ValidateInstallation);
            _logdestination = new Lazy<string>(ValidateLogDestination);

            AutoLogin = true;
            UseCollectionManager = true;

            this.CommandFiles = new List<string>();
            InvalidateDefaultRepository();
            InvalidateFileSystem();
            InvalidateSecurity();
        }

        public bool Verbose
        {
            get
            {
                return _isverbose;
            }

            set
            {
                this.SetVerbose(value);
            }
        }

        public bool VeryVerbose { get; set; }


        public bool ShowValidation { get; set; }

        public bool ShowCleanup { get => _showcleanup || ClassTrace.IsTraceEnabled(typeof(DORLERIAShellCleanupTraceFlag)); set => _showcleanup = true; }

        protected bool PrintToLog => true;

        public override string ToString() => GetType().Name + "(" + _id + ")";

        public void Print(string message, LogSeverity severity = LogSeverity.Undefined)
        {
            if (PrintToLog)
            {
                severity = (severity == LogSeverity.Undefined) ? LogSeverity.Information : severity;
                Log.Create(severity).WithHeader(message).Submit();
            }
            else
            {
                if (!IsSilent)
                    System.Console.WriteLine(message);
            }
        }

        protected void Warning(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Log.CreateWarning().WithHeader(message).WithData(data).Submit();
            }
        }

        protected void Warning(string message, params object[] data)
        {
            Warning(true, message, data);
        }

        protected void Error(string message, params object[] data)
        {
            Log.CreateError().WithHeader(message).WithData(data).Submit();
        }

        protected void Trace(bool condition, string message, params object[] data)
        {
            if (condition)
            {
                Trace(condition, LogSeverity.Debug, message, data);
            }
        }

        protected void Trace(bool condition, LogSeverity severity, string message, params object[] data)
        {
            if (condition)
                Log.Create(severity).WithHeader("[{0,-30}] {1}", this, message).WithData(data).Submit();
        }

        private void SetTraceFlagsByName(params string[] names)
        {
            foreach (string name in names)
            {
                if (PartialTypeResolver.TryResolve(name, null, out Type type))
                    ClassTrace.SetTrace(type, true);
                else
                    Warning("Q4809-05: DORLERIA trace-flag " + name.SQLIDQuote() + " was unsupported.");
            }
        }

        internal void SetTraceFlag(string traceflag, bool enable = true)
        {
            Trace(Verbose, "M4996-06: " + (enable ? "enable" : "disable") + " trace-flag " + traceflag.Quote() + " ...");
            switch (traceflag)
            {
                // short forms
                case "cube":
                    ClassTrace.SetTrace(typeof(DRATAVEL.Diagnostics.DRATAVELClientIOTraceFlag), enable);
                    break;
                case "app":
                    SetTraceFlagsByName("ChatOperationTraceFlag");
                    SetTraceFlagsByName("DORLERIAInstructionVerboseTraceFlag");
                    break;
                case "ui":
                    SetTraceFlagsByName("ChatShowUITraceFlag");
                    break;
                case "validation":
                    ShowValidation = true;
                    break;
                case "mif":
                    Trace(true, "M4861-03: enabling MIF trace ...");
                    ClassTrace.SetTrace(typeof(MIComponentIOTraceFlag), true);
                    break;
                case "nsio":
                    ClassTrace.SetTrace(typeof(AONDBIOTraceFlag), true);
                    break;
                case "replication":
                    SetTraceFlagsByName("DORLERIAReplicationVerboseTraceFlag");
                    break;
                case "certs":
                case "certificates":
                    SetTraceFlagsByName("DORLERIACertificateResolverTraceFlag");
                    SetTraceFlagsByName("DORLERIACertificateManagerTraceFlag");
                    SetTraceFlagsByName("DORLERIACertificateChainTraceFlag");
                    break;
                case "op":
                case "ops":
                case "operations":
                    SetTraceFlagsByName("ChatOperationTraceFlag");
                    break;
                case "manifest":
                    SetTraceFlagsByName("ChatManifestOperationTraceFlag");
                    break;
                case "disable-ad":
                    if (ClassTrace.SetTrace(typeof(DORLERIADisableAdvertisementLocationsTraceFlag), true))
                        Warning("R4976-02: repository advertisement disabled.");
                    break;
                case "net":
                case "network":
                    SetTraceFlagsByName("WebSocketClientSetupTraceFlag");
                    SetTraceFlagsByName("CubeRepositoryFinder");
                    break;
                case "server":
                    SetTraceFlagsByName("HttpServerVerboseTraceFlag");
                    break;
                case "cache":
                    SetTraceFlagsByName("DORLERIALocalStreamRepositoryTraceFlag");
                    SetTraceFlagsByName("DORLERIALocalStreamInsertTraceFlag");
                    break;
                case "trust":
                    SetTraceFlagsByName("DORLERIATrustMonitorTraceFlag");
                    break;
                default:
                    if (PartialTypeResolver.TryResolve(traceflag, null, out var type))
                        ClassTrace.SetTrace(type, enable);
                    else
                        Warning("W4273-08: trace option " + traceflag.Quote() + " was not understood.");
                    break;
            }
        }

        private void SetVerbose(bool verbose = true)
        {
            if (_isverbose != verbose)
            {
                if (_isverbose = verbose)
                {
                    this.ShowCleanup = true;
                    ClassTrace.SetTrace(typeof(DORLERIAWarningsTraceFlag), true);
                    _baseseverity = LogContext.Default.MinimumSeverity;
                    if (!IsSilent)
                        LogContext.Default.MinimumSeverity = LogSeverity.Debug;
                }
                else
                {
                    ClassTrace.SetTrace(typeof(DORLERIAWarningsTraceFlag), false);
                    this.ShowCleanup = false;
                    if (!IsSilent)
                        LogContext.Default.MinimumSeverity = _baseseverity;
                }
            }
        }

        private void SetVeryVerbose()
        {
            VeryVerbose = true;
            Log.DefaultFormat = LogPrinterFormat.Parsable;
        }

        public bool EnableDAV { get; set; }
        protected bool EnableMIF { get; set; }
        protected bool EnableFSP { get; set; }

        public IFileSystemProjector FS
        {
            get
            {
                return _fs.Value;
            }

            set
            {
                this.SetCurrentProjector(value);
            }
        }

        public IFileSystemProjector LocalFS => _localfs.Value;

        private WinFSPServiceManager FspManager => _fspmanager.Value;

        public DORLERIAShellParameters ActualParameters => _parameters.Value;

        public ICertificateManager Certificates => _certificates.Value;

        public PfxCertificateValidator CertificateValidator => Protection.Validator;

        public string CollectionURI => this.ActualParameters.CollectionURI;

        protected List<string> CommandFiles { get; }

        public DORLERIAShellParameters CommandLineParameters => _clp;

        protected VersatileCommandLineParser CommandLineParser => _commandlineparser.Value;

        private Commands.CommandParser CommandParser => _commandparser.Value;

        public string ConfigurationFile
        {
            get => _configurationfile.Value;
            set => SetConfigurationFile(value);
        }

        public string ConfigurationFileDefault => "aonsh.config";

        public DORLERIAShellParameters ConfigurationParameters => _configurationparameters.Value;

        public string ConnectionString { get; set; }

        public string ContainerLocation
        {
            get => _containerlocation.Value;
            set => SetContainerLocation(value);
        }

        public IRepositoryLocator DefaultRepository
        {
            get => _defaultrepository.Value;
            set => SetDefaultRepository(value);
        }

        public bool DisableLogForwarding { get; set; }

        public bool DisableLibraryDetection { get; set; }

        private bool HasApplication { get; set; }

        protected bool IsInstalled => _isinstalled.Value;

        public bool IsInteractive { get; set; }

        public bool IsWorkspaceCreated => _workspace.IsValueCreated;

        public bool IsSilent { get; set; }

        public LibraryStatus LIBDBStatus => _libdbstatus.Value;

        public string LogDestination => _logdestination.Value;

        public string LogDestinationDefault => "https://log-collector.example:42102/";

        protected ILogFollower LogForwarder => _logforwarder.Value;

        public string ProgramName => _programname.Value;

        public string ProjectDirectory => _projectdirectory.Value;

        public bool PromiscuousTls { get; set; }

        public IAONProtectionService Protection
        {
            get => _protection.Value;
            set => SetProtection(value);
        }

        private void SetProtection(IAONProtectionService value)
        {
            if (_protection.IsValueCreated)
                throw new InvalidOperationException("E5258-12: protection service already created.");
            _givenprotection = value;
        }

        protected RepositoryManager RM => RepositoryManager.Instance;
        protected bool RunInBackground { get; private set; }

        public ISecurityContext Security { get => _security.Value ?? (IsWorkspaceCreated ? _workspace.Value.DefaultSecurity : null); set => SetSecurity(value); }

        public ShellSecurityParameters SecurityParameters
        {
            get => _secpar;
            set => SetSecurity(value);
        }

        public AONDAVWebServer Server => _server.Value;

        public System.Net.IPAddress ServerAddress => _serveraddress.Value;

        public X509Certificate2 ServerCertificate
        {
            get => _scert.Value;
            set => SetServerCertificate(value);
        }

        protected bool ShowHelpOnly { get; private set; }
        protected ManualResetEvent StopSignal { get; }
        protected bool UseCollectionManager { get; private set; }

        public string WorkingDirectory { get => _workingdirectory.Value; set => SetWorkingDirectory(value); }

        public ICollectionManager Workspace => _workspace.Value;

        private string ValdidateWorkingDirectory()
        {
            var wd = _givenworkingdirectory
                  ?? Directory.GetCurrentDirectory()
                  ;
            wd = Path.GetFullPath(wd);
            if (Directory.Exists(wd) == false)
            {
                throw new DirectoryNotFoundException("E5188-08: specified working directory does not exist.");
            }
            return wd;
        }

        private string ValidateConfigurationFile()
        {
            var cf = _givenconfigurationfile ?? ConfigurationFileDefault;
            cf = Path.Combine(WorkingDirectory, cf);
            if (File.Exists(cf) == false)
            {
                if (_givenconfigurationfile != null)
                    throw new FileNotFoundException("E5188-09: specified configuration file does not exist.");
                cf = null;
            }
            return cf;
        }

        private DORLERIAShellParameters ValidateConfigurationParameters()
        {
            var result = new DORLERIAShellParameters();
            if (ConfigurationFile != null)
            {
                Trace(Verbose, "U4810-01: loading configuration file " + ConfigurationFile.Quote() + " ...");
                try
                {
                    var cfgsettings = ConfigurationHelper.LoadAppSettings(ConfigurationFile, false);
                    ConfigurationHelper.ApplyTo(cfgsettings, result);
                }
                catch (Exception x)
                {
                    throw new ApplicationException("E5188-10: configuration file " + ConfigurationFile.Quote() + " loading error.", x);
                }
            }
            return result;
        }

        private void InvalidateDefaultRepository()
        {
            _defaultrepository = new Lazy<IRepositoryLocator>(ValidateDefaultRepository);
        }

        private string ValidateProjectDirectory()
        {
            string result;
            if ((result = ActualParameters.ProjectDirectory) == null)
            {
                result = Directory.GetCurrentDirectory();
                {
                    do
                    {
                        if (File.Exists(Path.Combine(result, "binding.suction.xml")))
                            break;
                        result = Path.GetDirectoryName(result);
                    } while (result != null);
                }
            }
            if (result != null)
                Trace(ShowValidation, "R4578-10: using project-directory " + result.Quote() + ".");
            return result;
        }

        private VersatileCommandLineParser ValidateCommandLineParser()
        {
            var result = new VersatileCommandLineParser();
            result.StopAfterNonOption = true;
            result.AddOptionRule(0, "-?|--help|/?", _ => this.ShowHelpOnly = true);
            result.AddOptionRule(1, "-t|--trace", a => SetTraceFlag(a[0]));
            result.AddOptionRule(0, "-i|--interactive", _ => this.IsInteractive = true);
            result.AddOptionRule(0, "-v|--verbose", _ => this.SetVerbose());
            result.AddOptionRule(0, "-vi", _ => { this.SetVerbose(); this.IsInteractive = true; });
            result.AddOptionRule(0, "-ll", _ => this.SetVeryVerbose());
            result.AddOptionRule(0, "-l-", _ => this.DisableLogForwarding = true);
            result.AddOptionRule(1, "-r", a => CommandLineParameters.RepositoryURI = a[0]);
            result.AddOptionRule(1, "-u", a => CommandLineParameters.SecurityFile = a[0]);
            result.AddOptionRule(1, "-a", a => SetApplication(a[0]));
            result.AddOptionRule(0, "-am", _ => this.AutoMount = true);
            result.AddOptionRule(0, "-a-", _ => this.AutoLogin = false);
            result.AddOptionRule(1, "-c", e => ConfigurationFile = e[0]);
            result.AddOptionRule(0, "--dav", _ => this.EnableDAV = true);
            result.AddOptionRule(0, "--mif", _ => this.EnableMIF = true);
            result.AddOptionRule(0, "--fsp", _ => this.EnableFSP = true);
            result.AddOptionRule(0, "-n-", _ => DORLERIAConfiguration.DisableNotificationsGlobally = true);
            result.AddOptionRule(1, "-f", a => this.CommandFiles.Add(a[0]));
            result.AddOptionRule(1, "--password", a => CommandLineParameters.SecurityPassword = a[0]);
            result.AddOptionRule(1, "-p", a => this.SetParameterNvPair(a[0]));
            result.AddOptionRule(1, "--host-cert", a => CommandLineParameters.ServerCertificate = a[0]);
            result.AddOptionRule(1, "-s", a => CommandLineParameters.ServerClass = a[0]);
            result.AddOptionRule(1, "--port", a => CommandLineParameters.ServerPort = a[0]);
            result.AddOptionRule(1, "--ip", a => CommandLineParameters.ServerAddress = a[0]);
            result.AddOptionRule(1, "--logto", a => CommandLineParameters.LogDestination = a[0]);
            result.AddOptionRule(0, "--log", _ => CommandLineParameters.LogDestination = DORLERIAConfiguration.DefaultLogDestinationURL);
            result.AddOptionRule(0, "--rsh", _ => CommandLineParameters.EnableRemoteShell = "1");
            result.AddOptionRule(0, "--promtls", _ => this.PromiscuousTls = true);
            result.AddOptionRule(0, "--background", _ => this.RunInBackground = true);
            result.AddOptionRule(0, "-ws-", _ => this.SetWebSocketSupport(false));
            result.AddOptionRule(1, "-sp", a => DORLERIAConfiguration.SettingsDirectory = a[0]);
            return result;
        }

        private string NormalizeDirectory(string argument)
        {
            return Path.GetFullPath(argument);
        }

        private DORLERIAShellParameters ValidateParameters()
        {
            var result = new DORLERIAShellParameters();
            var scopelist = new DORLERIAShellParameters[]
            {
                CommandLineParameters,
                ConfigurationParameters
            };
            foreach (var dm in typeof(DORLERIAShellParameters).GetDataMembers())
            {
                object scopedvalue;
                for (int i = 0; i < scopelist.Length; i++)
                {
                    if ((scopedvalue = dm.GetValue(scopelist[i])) != null)
                    {
                        dm.SetValue(result, scopedvalue);
                        break;
                    }
                }
            }
            return result;
        }

        private DORLERIAShellParameters WithoutSecrets(DORLERIAShellParameters parameters)
        {
            var result = new DORLERIAShellParameters();
            foreach (var dm in typeof(DORLERIAShellParameters).GetDataMembers())
            {
                var value = dm.GetValue(parameters);
                if (value != null && dm.Name.EndsWith("Password", StringComparison.OrdinalIgnoreCase))
                    value = "***";
                dm.SetValue(result, value);
            }
            return result;
        }

        private ICollectionManager ValidateWorkspace()
        {
            Type t;
            var cmc = ActualParameters.CollectionManagerClass;
            if (cmc != null)
            {
                if (PartialTypeResolver.TryResolve(cmc, null, out var t1))
                    t = t1;
                else
                    throw new ApplicationException("E4350-09: collection-manager type " + cmc.Quote() + " was not found.");
            }
            else
            {
                t = typeof(DORLERIAWorkspace);
            }
            var result = (ICollectionManager)Activator.CreateInstance(t);
            result.Protection = this.Protection;
            var connectionstring = ConnectionString ?? ActualParameters.ConnectionString;
            if (result is DORLERIAWorkspace aw && connectionstring != null)
            {
                aw.DefaultConnectionString = connectionstring;
            }
            result.IsAutoLoginEnabled = this.AutoLogin;
            result.Protection = this.Protection;
            result.Certificates = this.Certificates;
            result.DefaultSecurity = this.Security;
            var defrepo = DefaultRepository;
            if (defrepo != null)
                result.DefaultRepository = defrepo;
            Trace(ShowValidation || Verbose, "U4350-08: using workspace [" + result + "]:",
                new { usr = result.DefaultSecurity?.UserName, loc = result.DefaultRepository?.Location }.ToDebugString()
                );
            if (result is DORLERIAWorkspace aw2)
            {
                if (aw2.IsInventoryAvailable)
                {
                    Trace(true, "M4441-15: mounting inventory ...");
                    aw2.Mount().Wait();
                }
            }
            InvalidateSecurity();
            AONMIF4317.RegisterSource(result, "Workspace");
            if (result is DORLERIAWorkspace w)
            {
                w.WorkspaceKey = "$primary";
                DORLERIAWorkspaceManager.Register(w);
            }
            return result;
        }

        private void InvalidateFileSystem()
        {
            _fs = new Lazy<IFileSystemProjector>(ValidateFileSystem);
        }

        private IFileSystemProjector ValidateFileSystem()
        {
            var result = new DORLERIAWorkspaceProjector(Workspace);
            Trace(ShowValidation, "M4377-13: using file-system [" + result + "].");
            return result;
        }

        private X509Certificate2 TryGetCertificateByThumbprint(string thumb, StoreName sname, StoreLocation sloc)
        {
            X509Certificate2 result = null;
            using (var st = new X509Store(sname, sloc))
            {
                st.Open(OpenFlags.ReadOnly);
                result = st.Certificates.OfType<X509Certificate2>()
                    .Where(c => c.Thumbprint.Equals(thumb, StringComparison.InvariantCultureIgnoreCase))
                    .FirstOrDefault();
            }

            return result;
        }

        private X509Certificate2 ValidateServerCertificate()
        {
            X509Certificate2 scert = null;
            if (_argcert != null)
            {
                scert = _argcert;
            }
            else
            {
                var sc = ActualParameters.ServerCertificate;
                if (sc != null)
                {
                    if (sc.Contains('.'))
                    {
                        sc = Path.Combine(WorkingDirectory, sc);
                        var pwdhandle = global::Security.PasswordFactory.FromPlainText(ActualParameters.ServerCertificatePassword ?? "");
                        var pwdcontext = Protection.OpenCredential(new DORLERIA.Security.Data.CredentialParameters() { FileName = sc, Password = pwdhandle });
                        scert = pwdcontext.EndCertificate;
                    }
                    else
                    {
                        scert = TryGetCertificateByThumbprint(sc, StoreName.My, StoreLocation.CurrentUser)
                            ?? TryGetCertificateByThumbprint(sc, StoreName.My, StoreLocation.LocalMachine);
                    }
                    if (scert == null)
                        throw new FileNotFoundException("E4440-05: server certificate was not found.");
                }
            }
            if (scert != null)
                Trace(ShowValidation, "M4440-05: using server certificate " + scert.GetCertHashString().Substring(0, 8) + ".");
            return scert;
        }

        private System.Net.IPAddress ValidateServerAddress()
        {
            var result = ActualParameters.ServerAddress;
            System.Net.IPAddress ipa;
            if (string.IsNullOrWhiteSpace(result))
            {
                ipa = System.Net.IPAddress.Parse("127.0.0.1"); // local-host address
            }
            else if (System.Net.IPAddress.TryParse(result, out ipa) == false)
            {
                switch (result)
                {
                    case "*":
                    case "all":
                        ipa = System.Net.IPAddress.Parse("0.0.0.0"); // any-address
                        break;
                    default:
                        throw new ArgumentException("E5152-06: server address malformed.");
                }
            }
            return ipa;
        }

        private AONDAVWebServer ValidateServer()
        {
            Type t;
            try
            {
                if (ActualParameters.ServerClass == null)
                {
                    t = typeof(AONDAVWebServer);
                }
                else
                {
                    t = PartialTypeResolver.Resolve(ActualParameters.ServerClass);
                }
                Trace(ShowValidation, "M4440-04: creating [" + t.FullName + "] ...");
                var result = (AONDAVWebServer)Activator.CreateInstance(t, this.Workspace, (string)null);
                if (int.TryParse(ActualParameters.ServerPort, out var port))
                    result.Port = port;
                result.Address = this.ServerAddress;
                result.ServerCertificate = this.ServerCertificate;
                result.HostName = ActualParameters.HostName ?? "localhost";
                Trace(ShowValidation, "M4341-08: using server [" + result + "] address " + result.Address.ToString().Quote() + " on " + result.Location.Quote() + ".");
                return result;
            }
            catch (Exception x)
            {
                Warning("W4377-28: server installation error: " + x.Message, x);
                throw x.PreserveStackTrace();
            }
        }

        private void SetCurrentProjector(IFileSystemProjector fs)
        {
            this._selectedfs = fs;
            InvalidateFileSystem();
        }

        private LocalFileSystemProjector ValidateLocalFileSystem()
        {
            var result = new LocalFileSystemProjector(null);
            return result;
        }

        private IRepositoryLocator ValidateDefaultRepository()
        {
            string loc;
            IRepositoryLocator result;
            if ((result = _homerepository) == null)
            {
                loc = ActualParameters.RepositoryURI;
                if (!string.IsNullOrWhiteSpace(loc))
                {
                    result = RM.GetRepositoryLocator(loc);
                    Trace(Verbose, "M4504-11: using default-repository " + result.Location.Quote() + ".");
                }
                else
                    result = null;
            }
            return result;
        }

        private string ValidateLogDestination()
        {
            var result = ActualParameters.LogDestination;
            result = "@" == result ? LogDestinationDefault : result;
            return result;
        }

        private ILogFollower ValidateLogForwarder()
        {
            ILogFollower result;

            var dest = LogDestination;
            if (Uri.TryCreate(dest, UriKind.Absolute, out var dud) == true)
            {
                result = new HttpLogMessageForwarder(dest);
                Trace(ShowValidation, "M4377-20: using log forwarder [" + result + "] at " + dest.Quote() + ".");
            }
            else if (dest != null)
            {
                Warning("W4463-09: log destination " + dest.Quote() + " invalid, ignored.");
                result = null;
            }
            else
                result = null;

            return result;
        }

        private IAONProtectionService ValidateProtectionService()
        {
            var result = _givenprotection ?? _givensecurity?.GetService<IAONProtectionService>();
            if (result == null)
            {
                result = new PfxProtectionService();
                CubeNameValidator.InquireCallback = RepositoryNameValidatorCallback;
            }
            Trace(ShowValidation, "M4503-08: using protection service [" + result + "].");
            return result;
        }

        private ISecurityContext RepositoryNameValidatorCallback(string keyid)
        {
            ISecurityContext result, passed = null;
            result = ((IDatabaseProtectionService)Protection).LookupCredential(keyid) as ISecurityContext;
            if (result == null)
            {
                var entry = this.Protection.Validator.LookupKeyIdentifier(keyid);
                if (entry != null)
                {
                    result = entry.Credential;
                    if (result == null)
                        result = Protection.OpenCredential(entry.Chain.First());
                }
            }
            if (result != null)
            {
                var cert = result.EndCertificate;
                if (cert != null && this.Protection.Validator.ShouldAccept(DORLERIACertificateUsage.Chat, cert, null, SslPolicyErrors.None))
                    passed = result;
            }
            return passed;

        }

        private ICertificateManager ValidateCertificateManager()
        {
            var result = new DORLERIACertificateManager(this.Protection);
            Trace(ShowValidation, "M4504-09: using certificate-manager [" + result + "].");
            return result;
        }

        private void InvalidateSecurity()
        {
            _security = new Lazy<ISecurityContext>(ValidateSecurity);
        }

        private ISecurityContext ValidateSecurity()
        {
            string fn;
            ISecurityContext result = null;
            if (_givensecurity == null)
            {
                // check collection
                if (_workspace.IsValueCreated)
                    result = Workspace.DefaultSecurity;
            }
            else
                result = Certificates.RegisterContext(_givensecurity);
            if (result == null)
            {
                fn = SecurityParameters?.FileName;
                fn = fn ?? ActualParameters.SecurityFile;
                if (fn != null)
                {
                    switch (Path.GetExtension(fn).ToLower())
                    {
                        case ".pfx":
                            result = SecurityPfxOpen(fn);
                            break;
                        default:
                            throw new NotSupportedException("E4297-18: security file " + fn.Quote() + " was not supported.");
                    }
                }
            }
            if (result != null)
                Trace(ShowValidation, "M4297-19: using security " + result.UserName.Quote() + " [" + result + "].");
            else
                Trace(ShowValidation, "M4297-79: credential was not configured.");
            return result;
        }

        private string ValidationContainerLocation()
        {
            string result = _givencontainerlocation ?? ActualParameters.ContainerLocation;
            Trace(ShowValidation, "M4514-15: using container location " + result.Quote() + ".");
            return result;
        }

        private bool ValidateInstallation()
        {
            this.InstallationConfigure();
            this.InstallTrust();
            this.InstallationCheck();
            return true;
        }

        private WinFSPServiceManager ValidateFspServiceManager()
        {
            return new WinFSPServiceManager(Workspace);
        }

        private LibraryStatus ValidateLIBDBStatus()
        {
            LibraryStatus result;
            if (!DisableLibraryDetection)
            {
                try { result = LibraryInstaller.Status.Result; }
                catch (Exception x) { Warning("W4810-05: database library LIBDB.DLL unavailable:", x); result = null; }
            }
            else
            {
                this.Warning(true, "R5120-22: database library detection skipped.");
                result = new LibraryStatus();
                result.FileName = "R5120-22:library-detection-skipped.";
                result.InstallationDirectory = "R5120-22:library-detection-skipped.";
            }

            return result;
        }

        private string ValidateProgramName()
        {
            var result = this.ActualParameters.ProgramName;
            if (string.IsNullOrWhiteSpace(result))
            {
                result = "AONSH-DBG";
            }
            return result;
        }

        private void InstallationConfigure()
        {
            DORLERIAConfiguration.DefaultResourceAssembly = this.GetType().Assembly;
            var containerlocation = ContainerLocation;
            if (containerlocation != null)
                if (DORLERIAConfiguration.WasContainerDirectoryEvaluated == false)
                {
                    Trace(Verbose, "U4336-29: install container location " + containerlocation.Quote() + " ...");
                    DORLERIAConfiguration.ContainerLocation = containerlocation;
                }
                else
                {
                    Warning("W4997-12: container directory was already set to " + DORLERIAConfiguration.ContainerLocation + ".");
                }
            var projectdirectory = ProjectDirectory;
            if (projectdirectory != null)
                DORLERIAConfiguration.ProjectDirectory = projectdirectory;
            var securitydirectory = ActualParameters.SecurityDirectory;
            if (securitydirectory != null)
                DORLERIAConfiguration.SecurityDirectory = securitydirectory;
            var localcachedirectory = ActualParameters.LocalCacheDirectory;
            if (localcachedirectory != null)
                RepositoryManager.DefaultLocalCacheDirectory = localcachedirectory;
            var settingsdirectory = ActualParameters.SettingsDirectory;
            if (settingsdirectory != null)
                DORLERIAConfiguration.SettingsDirectory = settingsdirectory;
            LibraryInstaller.EnableLibraryBuild = ParseBoolean(ActualParameters.EnableLibraryBuild);
            System.Net.ServicePointManager.MaxServicePointIdleTime = (int)System.TimeSpan.FromSeconds(10).TotalMilliseconds;
            #region cross-trust
            System.Net.ServicePointManager.ServerCertificateValidationCallback = this.CertificateCheckOverride;
            WebSocketPool.Instance.CertificateValidator = this.CertificateCheckOverride;
            #endregion
            DbProviderDetector.DetectDrivers();
            DRATAVEL.Network.CubeRepositoryFinder.RegisterManifestProvider(new CubeRepositoryCatalogResolver());
        }

        private void InstallTrust()
        {
            var trustfile = Path.Combine(this.WorkingDirectory, "dorleria-trust.xml");
            if (File.Exists(trustfile))
            {
                try
                {
                    var tb = new DORLERIATrustLoader().WithProtection(Protection);
                    tb.LoadTrustFile(trustfile);
                    Trace(Verbose, "M5258-26: trust file " + trustfile.Quote() + " was applied.");
                }
                catch (Exception x)
                {
                    Warning(true, "M5258-25: trust file " + trustfile.Quote() + " was not loaded:", x);
                }
            }
        }

        private void InstallationCheck()
        {
            this.InstallationCheckLIBDB();
            this.InstallationObjectFactory();
            this.InstallCubeNetworkSecurity();
        }

        private void InstallationObjectFactory()
        {
            ObjectFactorySetup.LoadAssemblies();
            ObjectFactorySetup.LoadOwnAssembly();
            ObjectFactorySetup.Install();
        }

        private void InstallCubeNetworkSecurity()
        {
            CubeContingentManager.Instance.ClientNetworkName = "AONSH";
            var inst = ObjectFactory.TryGetInstanceType(typeof(BRIVOTEC.Security.ISecurityProvider));
            if (inst != null)
            {
                Trace(ShowValidation, "M5072-20: CUBE network security using [" + inst.Name + "].");
            }
            else
            {
                Warning("W5073-18: CUBE network security provider is NOT available.");
            }
            NetworkAddressManager.AddressValidationHandler += this.AddressValidationHandler;
        }

        private void AddressValidationHandler(object sender, AddressValidationEventArgs args)
        {
            var xcert = args.PublicKey.KeyCertificate;
            if (xcert != null)
            {
                if (Protection.Validator.ShouldAccept(DORLERIACertificateUsage.Chat, xcert, null, SslPolicyErrors.None))
                    args.Accept();
                else
                    args.Reject();
            }
            else
            {
                Warning(true, "W5259-11: network credential validation ignored non X.509 credential ");
            }
        }

        private void InstallationCheckLIBDB()
        {
            try
            {
                var libdbstatus = LIBDBStatus;
                if (libdbstatus == null)
                    throw new NotSupportedException("W4997-09: database library is not installed.");
                Trace(ShowValidation, "M4997-09: database library version " + libdbstatus.Version + " found, checking ...", libdbstatus.ToDebugString());
                int rc;
                if ((rc = SQL2DB.Interop.VirtualMachine.VdbOpen(out var v)) == 0)
                {
                    SQL2DB.Interop.VirtualMachine.VdbClose(v);
                    Trace(Verbose, "M4997-09: database library check successful.");
                }
                else
                    throw new NotSupportedException("R5148-05: database library check failed (" + rc + ").");
            }
            catch (Exception x)
            {
                x = x.PruneToSignificant();
                Warning("W4997-10: database library unavailable: " + x.Message, x);
            }
        }

        private string ReadConfigurationParameter(string name)
        {
            var setting = System.Configuration.ConfigurationManager.AppSettings[name];

            setting = string.IsNullOrWhiteSpace(setting) ? null : setting.Trim();

            return setting;
        }

        private void SetApplication(string argument)
        {
            this.CommandLineParameters.Application = argument;
            switch (argument)
            {
                case "chat":
                    this.HasApplication = true;
                    CommandLineParameters.ServerClass = "Applications.Chat.ChatServer";
                    EnableDAV = true;
                    break;
                default:
                    this.Warning("E4648-07: using possibly unsupported application " + argument.Quote() + ".");
                    break;
            }
        }

        private void SetParameterNvPair(string argument)
        {
            var parts = argument.Split(new[] { '=', ':' }, 2);
            var name = parts[0];
            var value = 1 < parts.Length ? parts[1] : null;
            var dm = CommandLineParameters.GetType().GetDataMember(name);
            if (dm != null)
                dm.SetValue(this.CommandLineParameters, value);
            else
                throw new ArgumentException("E4811-17: configuration property " + name.Quote() + " was not supported.");
        }

        private void SetWebSocketSupport(bool usewebsocket)
        {
            CubeDriverBase.UseWebSocketDefault = usewebsocket;
            if (CubeDriverBase.UseWebSocketDefault == false)
                Warning(true, "W5137-04: CUBE web-sockets disabled.");
        }

        public void Dispose()
        {
            Trace(ShowCleanup, "M4377-19: disposing ...");
            Trace(ShowCleanup, "M4804-05: disposing web-sockets ...");
            WebSocketPool.Instance.Dispose();
            if (_server.IsValueCreated)
            {
                Trace(ShowCleanup, "M4377-19: disposing server ...");
                _server.Value.Dispose();
            }
            if (_workspace.IsValueCreated)
            {
                Trace(ShowCleanup, "M4377-19: disposing workspace ...");
                _workspace.Value.Dispose();
            }
            if (_logforwarder.IsValueCreated && _logforwarder.Value is IDisposable lf)
            {
                Trace(ShowCleanup, "M4377-19: disposing log forwarder ...");
                lf.Dispose();
            }
            if (_protection.IsValueCreated && _protection.Value is IDisposable p && _protection.Value != _givenprotection)
            {
                p.Dispose();
            }
            _rshserver?.Dispose();
            Trace(ShowCleanup, "M4377-19: dispose completed.");
        }

        public void Install()
        {
            if (!IsInstalled)
            {
                throw new ApplicationException("E4584-03: DORLERIA shell installation failed.");
            }
        }

        public int Run(params string[] args)
        {
            var result = 0;
            var cv = this.GetType().Assembly;
            Print("DORLERIA Shell Program, v" + cv.GetName().Version + " (" + cv.GetName().Name + ", "
#if DEBUG
                 + (Environment.Is64BitProcess ? "64" : "32") + ", " + System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription + ", debug" + ")\n"
#else
#if x86
                 + "32" + ", " + System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription + ", release" + ")\n"
#else
#if x64
                 + "64" + ", " + System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription + ", release" + ")\n"
#else
                 + "any" + ", " + System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription + ", release" + ")\n"
#endif
#endif
#endif
                 );
            var onlyargs = CommandLineParser.Parse(args).ToArray();
            var actualparameters = this.ActualParameters;
#if DEBUG
            Warning("W4809-10: NOTE: this is a DEBUG build.");
#endif
            var s = actualparameters.TraceFlags;
            if (s != null)
            {
                foreach (var flagname in s.Split(new[] { ' ', '\t', ',', ';' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()))
                {
                    SetTraceFlag(flagname);
                }
            }

            Install();

            ILogFollower follower;
            if (DisableLogForwarding == false && (follower = this.LogForwarder) != null)
            {
                LogContext.Default.AddFollower(follower);
                Print("M4298-03: DORLERIA shell log-forwarding to " + LogDestination.Quote() + " enabled.");
            }

            Trace(Verbose, "M4273-04: actual parameters:",
                ObjectDebugFormatter.ToDebugString(WithoutSecrets(actualparameters))
                );

            if (ShowHelpOnly)
            {
                this.Syntax("cmd");
                result = 0;
            }
            else if (IsInteractive == false && onlyargs.Any() == false && CommandFiles.Any() == false && actualparameters.Application == null)
            {
                Print("M4933-01: arguments missing, use -? or help for more information or -i for interactive console.");
                result = 1;
            }
            else
            {
                var projectdirectory = actualparameters.ProjectDirectory;
                if (projectdirectory != null && DORLERIAConfiguration.ProjectDirectory == null)
                {
                    DORLERIAConfiguration.ProjectDirectory = projectdirectory;
                    Trace(Verbose, "R4577-10: using project directory " + projectdirectory.Quote() + ".");
                }
                var collectionmanager = this.Workspace;
                if (Workspace is DORLERIAWorkspace aws)
                    if (this.AutoMount)
                    {
                        Trace(Verbose, "M4377-12: mounting inventory ...");
                        aws.Mount().Wait();
                    }
                if (EnableMIF)
                {
                    Trace(true, "M4333-05: enable MIF integration ...");
                    DORLERIA.Management.AONMIF4317.ProgramName = ProgramName;
                    DORLERIA.Management.AONMIF4317.Start();
                }
                if (EnableDAV)
                {
                    InitializeDAV();
                }
                if (ParseBoolean(actualparameters.EnableRemoteShell))
                {
                    InitializeRemoteShell();
                }
                if (EnableFSP)
                {
                    InitializeWinFsp();
                }
                foreach (var filename in CommandFiles)
                    this.ExecuteLocalFile(filename);
                if (onlyargs.Any())
                {
                    // put arguments back together as -cmd ...
                    var command = onlyargs.Select(this.QuoteIfNeeded).ToSeparatorList(" ");
                    Execute(command);
                }
                if (IsInteractive)
                {
                    RunInteractive();
                }
                else if (HasApplication && RunInBackground == false)
                {
                    RunService();
                }
                result = 0;
            }

            return result;
        }

        public int RunCmdl(string commandline)
        {
            var args = commandline.Split(new[] { ' ' });
            return Run(args);
        }

        public void Execute(string commandtext)
        {
            this.ExecuteAsync(new ShellCommandParameters() { CommandText = commandtext }).Wait();
        }

        public Task ExecuteAsync(string commandtext)
        {
            return this.ExecuteAsync(new ShellCommandParameters() { CommandText = commandtext });
        }

        public async Task<ShellCommandResult> ExecuteAsync(ShellCommandParameters parameters)
        {
            var output = new System.Text.StringBuilder();
            var commandtext = parameters.CommandText;
            var result = new ShellCommandResult();

            try
            {
                var instruction = this.CommandParser.Parse(commandtext);
                if (this.Verbose)
                    Log.Create(LogSeverity.Information)
                        .WithHeader("-- " + commandtext + " --> [" + instruction?.ToString() + "] ...")
                        .Submit();

                this.Install();

                using var ic = new InstructionContext(this);
                if (parameters.WantOutput)
                    ic.ResultBuffer = output;
                await instruction.ExecuteAsync(ic);
                result.SessionTerminated = ic.WasTerminated;
            }
            catch (Exception x)
            {
                if (parameters.NoThrow || parameters.WantOutput)
                {
                    result.Error = x;
                    if (parameters.WantOutput)
                        output.Append(x.ToSummaryString());
                }
                else
                    throw;
            }

            result.Content = parameters.WantOutput ? output.ToString() : null;
            return result;
        }

        public IInstructionContextHolder CreateInstructionContext() => new InstructionContext(this);

        public bool IsFeatureEnabled(string feature)
        {
            return ActualParameters.DebugOption?.Contains(feature) ?? false;
        }

        public void InitializeDAV()
        {
            var applicationinstallcommands = new List<string>();
            var applicationname = this.ActualParameters.Application;
            if (applicationname != null)
            {
                var debugmode = IsFeatureEnabled("app-debug");
                if (debugmode)
                    Warning("U4810-02: DORLERIA user-interface application debugging enabled.");
                applicationinstallcommands = new DORLERIAApplicationSetup(debugmode).GetInstallCommands(applicationname).ToList();
            }

            try
            {
                Server.Start();
            }
            catch (Exception x)
            {
                throw new ApplicationException("E5152-08: server [" + Server + "] on " + Server.Location + " could not be started.", x);
            }
            Trace(Verbose, "M4377-36: server [" + Server + "] listenting on " + Server.Location + ".");
            if (Workspace is IWorkspace ws)
                ws.ApplicationHostURI = Server.Location;

            foreach (var instruction in applicationinstallcommands)
            {
                Trace(Verbose, "M5113-06: execute application startup command: " + instruction);
                Execute(instruction);
            }
        }
        private void InitializeWinFsp()
        {
            FspManager.Start();
        }


        public void RunInteractive()
        {
            var stop = false;
            while (stop == false)
            {
                System.Console.Write("> ");
                var commandtext = System.Console.ReadLine();
                if (commandtext == null)
                    return;
                var parameters = new ShellCommandParameters();
                parameters.CommandText = commandtext;
                try { var result = ExecuteAsync(parameters).Result; stop = result.SessionTerminated; }
                catch (Exception x) { Error(x.PruneToSignificant().ToSummaryString(), x.PruneToSignificant()); }
            }
        }

        private void RunService()
        {
            if (Environment.UserInteractive)
            {
                Print("M4933-02: program running, press CTRL-C to terminate.");
                System.Console.CancelKeyPress += (sender, args) =>
                {
                    args.Cancel = true;
                    StopSignal.Set();
                };
            }
            StopSignal.WaitOne();
        }

        private void ExecuteLocalFile(string filename)
        {
            filename = Path.GetFullPath(filename);
            Trace(Verbose, "M4336-28: execute command file " + filename.Quote() + " ...");
            using (StreamReader reader = new StreamReader(filename, System.Text.Encoding.UTF8))
            {
                string text;
                while ((text = reader.ReadLine()) != null)
                    if (string.IsNullOrWhiteSpace(text))
                        continue;
                    else if (text.StartsWith("#"))
                        continue;
                    else
                        Execute(text);
            }
        }

        private void Syntax(string topic = null)
        {
            Print(
                HelpInstruction.LoadHelpText(topic)
                );
        }

        private void SetDefaultRepository(IRepositoryLocator argument)
        {
            _homerepository = argument;
            InvalidateDefaultRepository();
            if (_workspace.IsValueCreated)
                _workspace.Value.DefaultRepository = this.DefaultRepository;
        }

        private void SetSecurity(ShellSecurityParameters value)
        {
            _secpar = value;
            InvalidateSecurity();
        }

        private ISecurityContext SetSecurity(ISecurityContext security)
        {
            _givensecurity = security;
            if (security == null)
            {
                if (_workspace.IsValueCreated)
                    _workspace.Value.DefaultSecurity = null;
            }
            InvalidateSecurity();
            var oldsecurity = this.Security;

            if (security != null && _workspace.IsValueCreated)
                _workspace.Value.DefaultSecurity = this.Security;
            return oldsecurity;
        }

        private ISecurityContext SecurityPfxOpen(string filename)
        {
            ISecurityContext result = null;
            var pps = (PfxProtectionService)Protection;
            ProtectionManager.Instance.RegisterService("password", pps);
            var password = ActualParameters.SecurityPassword;
            bool retry;
            do
            {
                retry = false;
                try { result = pps.Load(filename, password); }
                catch (System.Security.Cryptography.CryptographicException x)
                {
                    Log.CreateWarning().WithHeader("W4297-20: password container open failed (" + x.HResult.ToString("X8") + "): " + x.Message).WithExceptionData(x).Submit();
                    if (x.HResult == unchecked((int)0x80070056) && IsInteractive && this.ActualParameters.SecurityPassword == null)
                    {
                        System.Console.Write("password: ");
                        password = System.Console.ReadLine();
                        retry = true;
                    }
                    else
                        throw x.PreserveStackTrace();
                }
            } while (retry);
            return result;
        }

        private void SetServerCertificate(X509Certificate2 value)
        {
            if (_scert.IsValueCreated)
                throw new InvalidOperationException("E4476-16: server certificate was already assigned.");
            _argcert = value;
        }

        private bool CertificateCheckOverride(object sender, System.Security.Cryptography.X509Certificates.X509Certificate certificate, System.Security.Cryptography.X509Certificates.X509Chain chain, System.Net.Security.SslPolicyErrors policyerrors)
        {
            var result = true;
            if (PromiscuousTls)
            {
                bool displayonce;
                lock (_certspassed)
                    displayonce = _certspassed.Add(certificate.GetCertHashString());
                if (displayonce)
                    Warning(Verbose, "W4741-04: DORLERIA application TLS certificate " + certificate.Subject.Quote() + " accepted due promiscuous mode:",
                        new { errors = policyerrors, thumbprint = certificate.GetCertHashString(), chain = chain.ToDebugString() }.ToDebugString(),
                        chain.ToDebugString()
                        );
            }
            else
            {
                if (policyerrors != SslPolicyErrors.None && VeryVerbose)
                {
                    Log.Create(LogSeverity.Information).WithHeader("R5029-13: DORLERIA certificate check callback, faulty chain (" + policyerrors.ToString() + "):")
                        .WithData(certificate?.Subject)
                        .WithData(chain.ToDebugString())
                        .Submit();
                }
                result = this.CertificateValidator.ShouldAccept(DORLERIACertificateUsage.Chat, (X509Certificate2)certificate, chain, policyerrors);
            }
            return result;
        }

        public void InitializeRemoteShell()
        {
            var shellservice = new DORLERIARemoteShellService(this);
            _rshserver = new RemoteShellServer();
            _rshserver.ServiceFactory = _ => shellservice;
            _rshserver.Start();
        }

        private string QuoteIfNeeded(string argument)
        {
            if (argument.Contains(' '))
            {
                argument = argument.Quote();
            }
            return argument;
        }

        private void SetContainerLocation(string value)
        {
            if (_containerlocation.IsValueCreated)
                throw new InvalidOperationException("E4514-14: container location already used.");
            _givencontainerlocation = value;
        }

        public static bool ParseBoolean(string value)
        {
            if (value == null)
                return false;
            value = value.Trim();
            if (value.Equals("1", StringComparison.OrdinalIgnoreCase))
                return true;
            if (value.Equals("0", StringComparison.OrdinalIgnoreCase))
                return false;
            if (Boolean.TryParse(value, out var b))
                return b;

            throw new System.FormatException("E5151-04: boolean argument " + value.Quote() + " was not accepted.");
        }

        private void SetConfigurationFile(string value)
        {
            if (_configurationfile.IsValueCreated)
                throw new InvalidOperationException("E5188-06: configuration file was already evaluated and cannot be set.");
            this._givenconfigurationfile = value;
        }
        private void SetWorkingDirectory(string value)
        {
            if (_workingdirectory.IsValueCreated)
                throw new InvalidOperationException("E5188-07: working directory was already evaluated.");
            this._givenworkingdirectory = value;
        }
    }
}
