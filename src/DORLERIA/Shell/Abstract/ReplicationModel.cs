/*
 * Turns the arguments of a replication instruction into repository locators and runs the
 * replication on them. Parse sends every token through the same branch, where it rejects options
 * and resolves each token to a locator. Execute then fetches the file system's replication
 * interface and hands it, with the locators, to the subclass.
 */
using Common;
using Common.Collections;
using DORLERIA.FileSystems;
using System.Collections.Generic;
using DORLERIA.Replication;

namespace DORLERIA.Shell.Abstract
{
    internal abstract class ReplicationModel : InstructionModel
    {
        protected static T Parse<T>(T result, System.Collections.Generic.IEnumerable<string> tokens) where T : ReplicationModel
        {
            var ix = 0;
            using System.Collections.Generic.IEnumerator<string>
                e = tokens.GetEnumerator();

            while (e.MoveNext())
            {
                switch (ix)
                {
                    case 0:
                        var arg = e.Current;
                        // Any token beginning with a dash is refused, so an argument like "-v"
                        // fails the whole parse instead of being taken as a repository.
                        if (arg.StartsWith("-"))
                            throw new System.ArgumentException("E5175-06: unsupported option " + arg.Quote() + ".");

                        result.URIs.Add(arg);
                        result.Repositories.Add(InstructionModelAsync.RM.GetRepositoryLocator(arg));
                        continue;
                }
            }
            return result;
        }

        public OrderedSet<IRepositoryLocator>
            Repositories { get; } = [];

        protected List<string> URIs { get; } 

        public ReplicationModel()
        {
            URIs = [];
        }
    
        public override void Execute(IInstructionContext ic)
        {
            // Fails before the subclass runs when the file system offers no replication.
            var replication = ic.GetReplication() ?? throw new System.NotSupportedException("E5175-16: the file system does not support replication.");
            Execute(ic, replication, Repositories);
        }

        protected abstract void Execute(IInstructionContext ic, IFileSystemReplication replication, IEnumerable<IRepositoryLocator> repos);
    }
}
