/*
 * Gives one shell instruction access to its parent shell program. Most properties forward to the
 * parent, and the setters write back to it, so changes made through one context are seen by later
 * contexts on the same parent. Helper methods resolve a file-system projector, repository or
 * security context from optional arguments. Each falls back to the parent's defaults and throws
 * when a required result is missing. Output goes to ResultBuffer when one is set, otherwise to the
 * parent's printer.
 */
using DORLERIA.Collections;
using DORLERIA.Exceptions;
using DORLERIA.FileSystems;
using DORLERIA.Repositories;
using DORLERIA.Security;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Data;
using DORLERIA.Shell.Model;

using Common;

using Security.Context;

using System;
using System.IO;
using System.Text;

namespace DORLERIA.Shell
{
    internal class InstructionContext : IInstructionContext, IInstructionContextHolder, IDisposable
    {
        public ICertificateManager Certificates => Parent.Certificates;

        public ICollectionManager Collections => Parent.Workspace;

        public bool IsInteractiveShell => Parent.IsInteractive;

        public bool IsSilent => Parent.IsSilent;

        public bool IsWorkspaceCreated => Parent.IsWorkspaceCreated;

        public DORLERIAShellProgram Parent { get; }

        public IAONProtectionService Protection => Parent.Protection;

        public StringBuilder ResultBuffer { get; set; }

        public bool WasTerminated { get; set; }

        public bool WantsOutput { get; }

        public InstructionContext(DORLERIAShellProgram parent)
        {
            Parent = parent;

            // Captured once here, so a later change to Parent.IsSilent does not reach WantsOutput,
            // unlike IsSilent, which is read live.
            WantsOutput = !Parent.IsSilent;
        }

        public void Dispose()
        {
        }

        public IFileSystemProjector GetProjector(bool local, bool nothrow = false, string colluri = null, string mountpath = null)
        {
            IFileSystemProjector projector;
            ICollectionManagerEntry collection = null;

            // An explicit collection takes priority over the defaults, and colluri wins when both
            // colluri and mountpath are given. A collection that cannot be found throws even when
            // nothrow is true; nothrow only covers a null projector.
            if (colluri is { } || mountpath is { })
            {
                if (colluri is { })
                {
                    collection = Parent.Workspace.OpenCollectionURI(colluri);

                    if (collection is null)
                    {
                        throw new CollectionNotAvailableException("E5120-16: collection  " + colluri.Quote() + " was not found.");
                    }
                }
                else if (mountpath is { })
                {
                    collection = Parent.Workspace.OpenCollection(PathBuilder.Parse(mountpath));

                    if (collection is null)
                    {
                        throw new CollectionNotAvailableException("E5120-16: no collection " + " is mounted at " + mountpath.Quote() + ".");
                    }
                }

                // The collection's FS may itself be null, and that case falls through to the check
                // below.
                projector = collection.FS;
            }
            else if (!local)
            {
                //
                // Default 'file-server' collection.

                projector = Parent.FS;
            }
            else
            {
                //
                // Default 'local' collection.

                projector = Parent.LocalFS;
            }

            // With nothrow set, callers can probe for a projector and get null back instead of an
            // exception.
            if (projector is null && !nothrow)
            {
                throw new FileNotFoundException("E4336-22: file-system projector not found.");
            }

            return projector;
        }

        public IRepositoryAccessContext GetRAC(ISecurityContext security = null)  => new SimpleRepositoryAccessContext(security);

        public IFileSystemReplication GetReplication()
        {
            // Yields null when the parent's file-server projector does not implement
            // IFileSystemReplication.
            return Parent.FS as IFileSystemReplication;
        }

        public IRepositoryLocator GetRepository(string uri = null, bool required = true)
        {
            IRepositoryLocator rep;

            // A null uri means the workspace default repository. Because required defaults to
            // true, a missing repository throws unless the caller opts out.
            if (uri is null)
            {
                rep = Parent.Workspace.DefaultRepository;
            }
            else
            {
                rep = RepositoryManager
                    .Instance
                    .GetRepositoryLocator(uri);
            }

            if (rep is null && required)
            {
                throw new ArgumentException("E4959-01: repository required.");
            }

            return rep;
        }

        public ISecurityContext GetSecurity(string username = null, bool required = false)
        {
            ISecurityContext security;

            // Unlike GetRepository, required defaults to false here, so a missing context comes
            // back as null unless the caller asks for it.
            if (username is null)
            {
                security = Parent.Security;
            }
            else
            {
                security = Certificates.LookupContext(username);
            }

            if (security is null && required)
            {
                throw new InvalidOperationException("E5172-09: security context required.");
            }

            return security;
        }

        /// <summary>
        /// Get URI for a specified path in this context.
        /// </summary>
        public string GetURI(PathSpecModel pathspec)
        {
            var result = default(string);
            var projector = GetProjector(pathspec.IsLocal);
            var basex = new Uri(projector.URI + "/");
            var xtypepath = new Uri(basex, pathspec.PathString);
            result = xtypepath.ToString();
            return result;
        }

        public void Print(string text, LogSeverity severity = default)
        {
            // When output is buffered, severity is dropped and each call adds one line.
            if (ResultBuffer is { })
            {
                ResultBuffer.AppendLine(text);
            }
            else
            {
                Parent.Print(text, severity);
            }
        }

        public void SetRepository(IRepositoryLocator repository)
        {
            Parent.DefaultRepository = repository;
        }

        public void SetSecurity(ShellSecurityParameters sp) => Parent.SecurityParameters = sp;

        public void SetSecurity(ISecurityContext security)
        {
            Parent.Security = security;
        }

        public void SetTraceFlags(bool enable, params string[] flags)
        {
            foreach (var flag in flags)
            {
                Parent.SetTraceFlag(flag, enable);
            }
        }

        public string ReadPasswordFromConsole(string prompt = null)
        {
            ConsoleKey key;
            var passwd = string.Empty;

            prompt = prompt ?? "password: ";

            // Keys are read without echo, and each printable character shows as an asterisk.
            // Backspace removes the last character and erases its asterisk, but does nothing on
            // empty input. Escape throws, and Enter ends the loop without being appended, since
            // its KeyChar is a control character. The finally block blanks only 60 columns, so a
            // longer prompt plus input leaves text behind.
            try
            {
                Console.Write(prompt);

                do
                {
                    var k = Console.ReadKey(true);

                    key = k.Key;

                    if (key == ConsoleKey.Backspace && passwd.Length > 0)
                    {
                        Console.Write("\b \b");
                        passwd = passwd.Substring(0, passwd.Length - 1);
                    }
                    else if (!char.IsControl(k.KeyChar))
                    {
                        Console.Write("*");
                        passwd += k.KeyChar;
                    }
                    else if (key == ConsoleKey.Escape)
                    {
                        throw new ApplicationException("E4517-04: password input aborted.");
                    }
                }
                while (key != ConsoleKey.Enter);
            }
            finally
            {
                //
                // Clear prompt text before returning...

                Console.Write("\r" + new string(' ', 60) + "\r");
            }

            return passwd;
        }

        /// <summary>
        /// Only sets the flag; stopping work is left to whoever reads WasTerminated.
        /// </summary>
        public void SetTerminated() => WasTerminated = true;
    }
}
