/*
 * Shell command, named "replication-pull" or "pull", that pulls each listed repository through the
 * replication object of the entry taken from the instruction context; parsing uses the base
 * class's generic parser.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DORLERIA.FileSystems;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;

namespace DORLERIA.Shell.Model
{

    [CommandName("replication-pull", "pull")]
    class ReplicationPullModel
        : ReplicationInstructionModelAsync
    {


        // Methods

        public static ReplicationPullModel Parse(IEnumerable<string> tokens)
        {
            return Parse<ReplicationPullModel>(tokens);
        }

        public override Task ExecuteAsync(IInstructionContext ic)
        {
            var replication = GetEntry(ic).Replication;
            foreach(var repo in Repositories)
                replication.Pull(repo);
            // The method itself awaits nothing, so callers get an already completed task once
            // every pull call has returned.
            return Task.CompletedTask;
        }
    }
}
