/*
 * Open settings that by default open an existing file read-only.
 */
using System.IO;

namespace DORLERIA.Collections.Data
{
    public class FileOpenParameters
    {
        public FileMode Mode = FileMode.Open;
        public FileAccess Access = FileAccess.Read;
    }
}
