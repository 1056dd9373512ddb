using System.Collections.Generic;

using DORLERIA.FileSystems;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;

namespace DORLERIA.Shell.Model
{

    [CommandName("replication-push", "push")]
    class ReplicationPushModel
        : ReplicationModel
    {


        // Methods

        public static ReplicationPushModel Parse(IEnumerable<string> tokens)
        {
            var free = new ReplicationPushModel();
            return Parse(free, tokens);
        }

        protected override void Execute(IInstructionContext ic, IFileSystemReplication replication, IEnumerable<IRepositoryLocator> repos)
        {
            // Pushes to each repository in turn; an exception from one push stops the remaining
            // ones.
            foreach(var repo in repos)
                replication.Push(repo);
        }
    }
}
