using DORLERIA.Changes;
using System.IO;

namespace DORLERIA.Serialization
{
    /// <summary>
    /// Writes change sets to a stream and reads them back.
    /// </summary>
    public interface IChangeSetSerializer
    {
        void Write(ChangeSet cset, Stream stream);

        ChangeSet Read(Stream stream, ChangeSetReadParameters parameters = null);
    }
}
