using System.Collections.Generic;

namespace QUASADEX.Commands.Namespace
{
    /// <summary>
    /// Deletes each of Arguments; Silent reports no result.
    /// </summary>
    public class NamespaceDeleteCommand : NamespaceCommand
    {
        public List<object> Arguments = new List<object>();

        public bool Silent;
    }
}
