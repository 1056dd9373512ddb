/*
 * Gives shell instructions access to the running shell and its services: certificates,
 * collections, protection, file system projection and replication. It also lets them select
 * repositories and security contexts, set trace flags, print at a chosen severity, build URIs from
 * path specifications and read passwords from the console.
 */
using Communication.Client;
using Common;
using Security.Context;
using DORLERIA.Diagnostics;
using DORLERIA.FileSystems;
using DORLERIA.Repositories;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;
using DORLERIA.Security;

namespace DORLERIA.Shell.Abstract
{
    public interface IInstructionContext
    {   
        ICertificateManager Certificates
        {
            get;
        }

        ICollectionManager Collections
        {
            get;
        }

        bool IsInteractiveShell
        {
            get;
        }

        bool IsSilent
        {
            get;
        }

        bool IsWorkspaceCreated
        {
            get;
        }

        DORLERIAShellProgram Parent
        {
            get;
        }

        IAONProtectionService Protection
        {
            get;
        }

        bool WantsOutput
        {
            get;
        }

        /// <summary>
        /// The only settable property, so an instruction can record termination on the shared
        /// context.
        /// </summary>
        bool WasTerminated
        {
            get;
            set;
        }

        IFileSystemProjector GetProjector(bool local = false, bool nothrow = false, string colluri = null, string mountpath = null);

        IFileSystemReplication GetReplication();

        IRepositoryLocator GetRepository(string uri = null, bool required = false);

        ISecurityContext GetSecurity(string username = null, bool required = false);

        void SetRepository(IRepositoryLocator repository);

        void SetSecurity(ShellSecurityParameters sp);

        void SetSecurity(ISecurityContext security);

        void SetTraceFlags(bool enable, params string[] flags);

        void Print(string text, LogSeverity severity = LogSeverity.Trace);

        string GetURI(PathSpecModel pathspec);

        IRepositoryAccessContext GetRAC(ISecurityContext security = null);

        string ReadPasswordFromConsole(string prompt = null);
    }
}
