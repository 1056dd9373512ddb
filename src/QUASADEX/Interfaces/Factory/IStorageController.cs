namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the storage commands of an execution target.
    /// </summary>
    public interface IStorageController
    {
    }
}
