/*
 * Shell command, named "replication-push" or "push", that pushes each listed repository through
 * the replication object of the entry taken from the instruction context.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using DORLERIA.FileSystems;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;

namespace DORLERIA.Shell.Model
{

    [CommandName("replication-push", "push")]
    class ReplicationPushModel
        : ReplicationInstructionModelAsync
    {


        // Methods

        public static ReplicationPushModel Parse(IEnumerable<string> tokens)
        {
            return Parse<ReplicationPushModel>(tokens);
        }

        public override Task ExecuteAsync(IInstructionContext ic)
        {
            var replication = GetEntry(ic).Replication;
            // The entry is looked up once before the loop, so all repositories are pushed in list
            // order through the same replication object.
            foreach(var repo in Repositories)
                replication.Push(repo);
            return Task.CompletedTask;
        }
    }
}
