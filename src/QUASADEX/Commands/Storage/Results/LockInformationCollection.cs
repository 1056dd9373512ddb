namespace QUASADEX.Commands.Storage.Results
{
    /// <summary>
    /// The locks held on a storage path.
    /// </summary>
    public class LockInformationCollection
    {
    }
}
