using QUASADEX;
using QUASADEX.RuntimeTypes;
using QUASADEX.Navigation;
using QUASADEX.EcHost;
using Common;
using QUASADEX.Commands.Security;

namespace QUASADEX.Commands.Server
{
    /// <summary>
    /// Gets the attachment presenter cache; it carries no arguments.
    /// </summary>
    public class AttachmentPresenterCacheGetCommand : ICommandBase
    {
    }
}
