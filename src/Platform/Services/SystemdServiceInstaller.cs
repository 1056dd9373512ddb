using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Common;
using Platform.Services.Data;
using Platform.Services.Diagnostics;

namespace Platform.Services
{
    /// <summary>
    /// Installs a .NET service on Linux as a systemd unit: writes &lt;name&gt;.service into the
    /// unit directory and drives it with systemctl. The service runs in the foreground
    /// (Type=simple), as the host program does when started with --raas.
    /// </summary>
    public class SystemdServiceInstaller : IServiceInstaller
    {
        public const string UnitDirectoryDefault = "/etc/systemd/system";

        public string UnitDirectory { get; }

        public string SystemCtl { get; }

        public SystemdServiceInstaller(string unitdirectory = UnitDirectoryDefault, string systemctl = "systemctl")
        {
            UnitDirectory = unitdirectory;
            SystemCtl = systemctl;
        }

        private static bool Verbose => ClassTrace.IsTraceEnabled(typeof(ServiceInstallerVerboseTraceFlag));

        public string GetUnitFileName(string servicename) => Path.Combine(UnitDirectory, servicename + ".service");

        /// <summary>
        /// The unit file text. An assembly run under Mono is started through the runtime that
        /// runs this process; '%' is doubled as systemd's specifier escape.
        /// </summary>
        public string GetUnitText(string commandline, string servicename, string displayname)
        {
            var program = commandline.StartsWith("\"") ? commandline.Split('"')[1] : commandline.Split(' ')[0];
            var runtime = Type.GetType("Mono.Runtime") != null && program.EndsWith(".exe", StringComparison.OrdinalIgnoreCase)
                ? Process.GetCurrentProcess().MainModule.FileName + " "
                : null;

            return new StringBuilder()
                .Append("[Unit]\n")
                .Append("Description=").Append(displayname ?? servicename).Append('\n')
                .Append("After=network.target\n\n")
                .Append("[Service]\n")
                .Append("Type=simple\n")
                .Append("ExecStart=").Append((runtime + commandline).Replace("%", "%%")).Append('\n')
                .Append("Restart=on-failure\n\n")
                .Append("[Install]\n")
                .Append("WantedBy=multi-user.target\n")
                .ToString();
        }

        public void InstallService(string commandline, string servicename, string displayname)
        {
            var filename = GetUnitFileName(servicename);
            File.WriteAllText(filename, GetUnitText(commandline, servicename, displayname));
            if (Verbose)
                Log.Create(LogSeverity.Verbose).WithHeader($"service unit {filename} written.").Submit();

            RunSystemCtl(true, "daemon-reload");
            RunSystemCtl(true, "enable", servicename);
        }

        public void UnInstallService(string servicename)
        {
            RunSystemCtl(false, "disable", servicename);
            File.Delete(GetUnitFileName(servicename));
            RunSystemCtl(true, "daemon-reload");
        }

        public void StartService(string servicename)
        {
            RunSystemCtl(true, "start", servicename);
        }

        public void StopService(string servicename, int timeoutseconds)
        {
            RunSystemCtl(true, timeoutseconds, "stop", servicename);
        }

        /// <summary>
        /// Installed when the unit file exists; running when systemctl is-active succeeds.
        /// </summary>
        public ServiceStatus QueryStatus(string servicename)
        {
            var installed = File.Exists(GetUnitFileName(servicename));

            return new ServiceStatus
            {
                IsInstalled = installed,
                IsRunning = installed && 0 == RunSystemCtl(false, "is-active", "--quiet", servicename),
            };
        }

        private int RunSystemCtl(bool required, params string[] arguments) => RunSystemCtl(required, 60, arguments);

        private int RunSystemCtl(bool required, int timeoutseconds, params string[] arguments)
        {
            var commandline = string.Join(" ", arguments);
            if (Verbose)
                Log.Create(LogSeverity.Verbose).WithHeader($"{SystemCtl} {commandline}").Submit();

            using (var process = Process.Start(new ProcessStartInfo(SystemCtl, commandline) { UseShellExecute = false }))
            {
                if (!process.WaitForExit(timeoutseconds * 1000))
                    throw new TimeoutException($"{SystemCtl} {commandline}: no answer in {timeoutseconds} s.");

                if (required && process.ExitCode != 0)
                    throw new InvalidOperationException($"{SystemCtl} {commandline}: exit code {process.ExitCode}.");

                return process.ExitCode;
            }
        }
    }
}
