/*
 * Security command with no members and no grammar attribute.
 */
using Common;

namespace QUASADEX.Commands.Security;

public class ServicePermissionManagerGetCommand : SecurityCommand
    {
    }
