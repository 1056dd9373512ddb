/*
 * Maps a mount point onto a workspace collection over WebDAV. Connect starts a local WebDAV server
 * for the collection on a free loopback port, then runs "net.exe use" to map the drive to that
 * server's location. If net use exits with a nonzero code, the server is disposed and an exception
 * is raised. Otherwise the caller receives an opaque Handle that holds the server and drive.
 * Disconnect needs that Handle to run "net use /d" for the drive.
 */
using Common;
using DORLERIA.Shell;
using DORLERIA.Web.DAV;
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace DORLERIA.Drivers.DAV
{
    class DAVMappingProviderFactory : IDriveMappingProvider
    {
        /// <summary>
        /// Pairs the running server with the drive it serves, so Disconnect can find the drive to
        /// unmap; Dispose tolerates a null Host.
        /// </summary>
        private class Handle : IDisposable
        {
            public AONDAVWebServer Host { get; }
            public string Drive { get; }

            public Handle(AONDAVWebServer drivehost, string drive)
            {
                Drive = drive;
                Host = drivehost;
            }

            public void Dispose()
            {
                Host?.Dispose();
            }
        }

        public string Name => "WebDAV";

        public async Task<object> Connect(IWorkspace workspace, Shell.Data.DriveMappingParameters parameters)
        {
            string hosturi = null;
            AONDAVWebServer drivehost = null;
            string drive = parameters.MountPoint;

            Log.Debug("U5263-13: connect network drive " + parameters.MountPoint.Quote() + " to " + workspace.ApplicationHostURI + " using WebDAV ...");

            if (hosturi == null)
            {
                // The workspace must also implement ICollectionManager, or this cast throws
                // InvalidCastException before any server is created.
                drivehost = new AONDAVWebServer((ICollectionManager)workspace, parameters.CollectionPath);
                drivehost.ServerCertificate = Shell.DORLERIADriveMapper.ServerCertificate;
                drivehost.HostName = "localhost";
                // Free loopback port, so concurrent WebDAV mappings on this machine do not collide.
                drivehost.Port = FreePort();
                // Location is read only after Start, and it is the address that net use maps the
                // drive to.
                drivehost.Start();
                hosturi = drivehost.Location;
            }

            int exitCode = await ConnectScript(drive, hosturi);

            if (exitCode != 0)
            {
                // Disposing here releases the server's port, since no Handle is returned to
                // dispose it later.
                drivehost?.Dispose();
                throw new InvalidOperationException("net use failed for " + drive.Quote() + " with exit code " + exitCode);
            }

            return new Handle(drivehost, drive);
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose an unused loopback port. The listener
        /// is stopped before returning so the WebDAV server can bind that same port.
        /// </summary>
        private static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            try
            {
                return ((IPEndPoint)listener.LocalEndpoint).Port;
            }
            finally
            {
                listener.Stop();
            }
        }

        public async Task Disconnect(object handle)
        {
            // Handles of any other type, and null, are ignored without error.
            Handle h = handle as Handle;

            if (h != null)
            {
                await DisconnectScript(h.Drive);
            }
        }

        private Task<int> ConnectScript(string drive, string hosturi)
        {
            return RunScript($"use {QuoteArgument(drive)} {QuoteArgument(hosturi)}");
        }

        private Task<int> DisconnectScript(string drive)
        {
            return RunScript($"use /d {QuoteArgument(drive)}");
        }

        /// <summary>
        /// Removes embedded double quotes and wraps the result in quotes, so a value cannot split
        /// into extra net.exe arguments; for example a"b becomes "ab", and null becomes "".
        /// </summary>
        private static string QuoteArgument(string value)
        {
            return "\"" + (value ?? string.Empty).Replace("\"", string.Empty) + "\"";
        }

        /// <summary>
        /// Runs net.exe with the given arguments and returns a task that completes with the process
        /// exit code once the runner raises OnExited.
        /// </summary>
        private Task<int> RunScript(string command)
        {
            TaskCompletionSource<int> signal = new TaskCompletionSource<int>();

            ProcessRunner runner = new ProcessRunner();

            runner.FileName = "net.exe";
            runner.Arguments = command;
            runner.ShowOutput = true;
            runner.Start();

            Log.Information("M5263-14: connect script " + runner.Arguments.Quote() + " ...");

            runner.OnExited += (sender, args) => signal.SetResult(runner.Process.ExitCode);

            return signal.Task;
        }


    }
}
