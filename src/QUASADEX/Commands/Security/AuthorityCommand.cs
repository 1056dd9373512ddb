using QUASADEX.Attributes;
using QUASADEX.Commands;
using Common;

namespace QUASADEX.Commands.Security
{
    /// <summary>
    /// Abstract authority command class
    /// </summary>
    public abstract class AuthorityCommand 
    {
    }

}
