/*
 * Implements install. Parse collects target names and rejects any option. ExecuteAsync handles the
 * targets in order and awaits each one. The only recognised target, libdb, awaits the library
 * installer's status and prints its version, installation directory and file name, or a warning
 * when no version is reported. An unknown target throws, but only after the targets before it in
 * the list have run.
 */
using DORLERIA.FileSystems;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;
using Common;
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;

namespace DORLERIA.Shell.Model
{
    [CommandName("install")]
    public class InstallInstruction : InstructionModelAsync
    {
        public List<string> Targets { get; }

        public InstallInstruction()
        {
            Targets = new List<string>();
        }

        public static InstallInstruction Parse(IEnumerable<string> tokens)
        {
            var obj = new InstallInstruction();

            foreach (var token in tokens)
            {
                if (token.StartsWith("-"))
                {
                    // Any token starting with a dash stops parsing with an exception.
                    throw new ArgumentException("E4644-04: option " + token.Quote() + " was not supported.");
                }
                obj.Targets.Add(token);
            }
            return obj;
        }

        public override async Task ExecuteAsync(IInstructionContext ic)
        {
            foreach (var target in Targets)
            {
                switch (target)
                {
                    case "libdb":
                        await InstallDatabaseLibrary(ic);
                        break;

                    default:
                        throw new ArgumentException("E4644-06: installation target " + target.Quote() + " not supported.");
                }
            }
        }

        private async Task InstallDatabaseLibrary(IInstructionContext ic)
        {
            var buffer = new StringBuilder();
            // Status is awaited as a task; a null Version is taken to mean the library is not
            // available.
            var status = await SQL2DB.LibraryInstaller.Status;

            if (null != status.Version)
            {
                // Each row is a bullet, the label left-aligned in 30 characters, a colon and the
                // value. Version.ToString(4) prints four components, e.g. 1.2.0.0.
                buffer.AppendFormat("  · {0,-30} : {1}", "Version", status.Version.ToString(4));
                buffer.AppendLine();

                buffer.AppendFormat("  · {0,-30} : {1}", "InstallationDirectory", status.InstallationDirectory);
                buffer.AppendLine();

                buffer.AppendFormat("  · {0,-30} : {1}", "FileName", status.FileName);
                buffer.AppendLine();

                ic.Print("D4464-05: database library (libdb) status:\n" + buffer?.ToString());
            }
            else
            {
                ic.Print("W4464-07: database library (libdb) status: not available");
            }
        }
    }
}
