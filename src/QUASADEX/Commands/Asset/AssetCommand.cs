using Common;

namespace QUASADEX.Commands.Asset
{
    /// <summary>
    /// Abstract base class for any asset command.
    /// </summary>
    public abstract class AssetCommand : ICommandBase
    {
    }

    /// <summary>
    /// Abstract base class for any asset sharing command.
    /// </summary>
    public abstract class AssetSharingCommand : AssetCommand
    {
    }
}
