using System.Collections.Generic;

using DORLERIA.FileSystems;
using DORLERIA.Shell.Abstract;
using DORLERIA.Shell.Attributes;

namespace DORLERIA.Shell.Model
{

    /// <summary>
    /// Registers the command under its full name and a short alias, so either token selects this
    /// model.
    /// </summary>
    [CommandName("replication-pull", "pull")]
    class ReplicationPullModel
        : ReplicationModel
    {


        // Methods

        public static ReplicationPullModel Parse(IEnumerable<string> tokens)
        {
            var free = new ReplicationPullModel();
            // The shared parser fills this new instance from the tokens and returns it, so options
            // are read the same way for pull and push.
            return Parse(free, tokens);
        }

        protected override void Execute(IInstructionContext ic, IFileSystemReplication replication, IEnumerable<IRepositoryLocator> repos)
        {
            // Pulls from each repository in the order given; an empty sequence does nothing.
            foreach(var repo in repos)
                replication.Pull(repo);
        }
    }
}
