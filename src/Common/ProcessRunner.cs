using System;
using System.Diagnostics;

namespace Common
{
    /// <summary>
    /// Runs a program as a child process. With ShowOutput its output and error lines are written
    /// to the console; OnExited is raised when it ends.
    /// </summary>
    public class ProcessRunner
    {
        public string FileName { get; set; }

        public string Arguments { get; set; }

        public string WorkingDirectory { get; set; }

        public bool ShowOutput { get; set; }

        public Process Process { get; private set; }

        public event EventHandler OnExited;

        public override string ToString() => GetType().Name;

        protected virtual void SetupProcessInfo(ProcessStartInfo info)
        {
            info.FileName = FileName;
            info.Arguments = Arguments ?? string.Empty;
            info.WorkingDirectory = WorkingDirectory ?? string.Empty;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = ShowOutput;
            info.RedirectStandardError = ShowOutput;
        }

        public void Start()
        {
            var info = new ProcessStartInfo();
            SetupProcessInfo(info);

            var process = new Process { StartInfo = info, EnableRaisingEvents = true };
            process.Exited += (sender, e) => OnExited?.Invoke(this, e);
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) Console.Out.WriteLine(e.Data); };
            process.ErrorDataReceived += (sender, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };

            Process = process;
            process.Start();

            if (info.RedirectStandardOutput)
                process.BeginOutputReadLine();
            if (info.RedirectStandardError)
                process.BeginErrorReadLine();
        }

        /// <summary>
        /// Kills the process unless it has ended.
        /// </summary>
        public void Terminate()
        {
            if (Process != null && !Process.HasExited)
                Process.Kill();
        }
    }
}
