using DORLERIA.Publications.Data;
using DORLERIA.Security;
using Security.Context;
using Serialization.BER;
using System.Security.Cryptography.X509Certificates;

namespace DORLERIA.Publications
{
    /// <summary>
    /// Values rise with privilege. Every sharing role documented with owner also holds read and
    /// write.
    /// </summary>
    public enum PublicationPermission
    {
        read = 0,

        write = 1,

        owner = 2,

        /// <summary>
        /// No permission: the name is listed without access.
        /// </summary>
        None = -1,

        // the names callers use for the permissions above
        Read = read,
        Reader = read,
        Write = write,
        Writer = write,
        verb = write,
        Owner = owner,
        Any = read,
    }
}
