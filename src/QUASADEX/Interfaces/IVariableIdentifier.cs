namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Identifies a variable of the session by its key and suffix.
    /// </summary>
    public interface IVariableIdentifier : IAssetOrVariableIdentifier
    {
    }
}
