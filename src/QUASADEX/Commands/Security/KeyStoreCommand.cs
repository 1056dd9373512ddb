/*
 * Abstract base for key store commands that implements ICommandBase directly rather than deriving
 * from SecurityCommand.
 */
using QUASADEX.Interfaces;

namespace QUASADEX.Commands.Security;

public abstract class KeyStoreCommand : ICommandBase
    {
    }
