/*
 * Abstract base for security commands, with no members of its own.
 */
using QUASADEX.Commands.Identity.Locators;
using QUASADEX.Interfaces;
using Common;

namespace QUASADEX.Commands.Security;

public abstract class SecurityCommand : ICommandBase
    {
    }
