using System;
using Common;
using Common.Logging;

namespace DORLERIA.Shell
{
    /// <summary>
    /// The DORLERIA shell's start (DORLERIAShell.exe, built beside DRATAVELHostProgram.exe, whose
    /// classes it runs): the log on the console, the shell's Run, its result as the exit code.
    /// </summary>
    internal static class DORLERIAShell
    {
        public static int Main(string[] args)
        {
            // The shell's classes are in the host program, not in this entry assembly.
            ObjectFactorySetup.LoadAssemblies(name => name.EndsWith(".dll", StringComparison.OrdinalIgnoreCase) || name == "DRATAVELHostProgram.exe");
            LogContext.Default.AddFollower(new ConsoleLogFollower());

            using var shell = new DORLERIAShellProgram();
            try
            {
                return shell.Run(args);
            }
            catch (Exception x)
            {
                Log.CreateError().WithHeader(x.PruneToSignificant().ToSummaryString()).WithExceptionData(x).Submit();
                return 7;
            }
        }
    }
}
