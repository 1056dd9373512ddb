namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Marks an exception whose message is meant for the user; handlers pass it on unchanged.
    /// </summary>
    public interface IGeneralException
    {
    }
}
