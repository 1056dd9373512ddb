/*
 * Concrete IoOperation with no behavior of its own, used through the base class's stream handling
 * and Flush.
 */
using QUASADEX.Serialization.Accessors;

namespace QUASADEX.Serialization.Operations
{
    internal class FileFlushOperation : QUASADEX.Serialization.Operations.IoOperation
    {
        public FileFlushOperation()
        {
        }
    }
}
