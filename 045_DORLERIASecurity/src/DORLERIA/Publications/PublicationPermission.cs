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

        owner = 2
    }
}
