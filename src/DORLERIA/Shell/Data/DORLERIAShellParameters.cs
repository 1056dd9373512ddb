using System.Collections.Generic;

namespace DORLERIA.Shell.Data
{
    /// <summary>
    /// Settings of the shell, from the command line or the configuration file (by member name). A
    /// member left null is taken from the next scope.
    /// </summary>
    public class DORLERIAShellParameters
    {
        public string Application { get; set; }

        public string CollectionManagerClass { get; set; }

        public string CollectionURI { get; set; }

        public string ConnectionString { get; set; }

        public string ContainerLocation { get; set; }

        public List<string> DebugOption { get; set; }

        public string EnableLibraryBuild { get; set; }

        public string EnableRemoteShell { get; set; }

        public string HostName { get; set; }

        public string LocalCacheDirectory { get; set; }

        public string LogDestination { get; set; }

        public string ProgramName { get; set; }

        public string ProjectDirectory { get; set; }

        public string RepositoryURI { get; set; }

        public string SecurityDirectory { get; set; }

        public string SecurityFile { get; set; }

        public string SecurityPassword { get; set; }

        public string ServerAddress { get; set; }

        public string ServerCertificate { get; set; }

        public string ServerCertificatePassword { get; set; }

        public string ServerClass { get; set; }

        public string ServerPort { get; set; }

        public string SettingsDirectory { get; set; }

        public string TraceFlags { get; set; }
    }
}
