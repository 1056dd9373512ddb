/*
 * Declares an empty command type that implements ICommandBase and carries no fields.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using Common;
using QUASADEX.Commands.Security;

namespace QUASADEX.Commands.Server
{
    public class AttachmentPresenterCacheGetCommand : ICommandBase
    {
    }
}
