namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the content type commands of an execution target.
    /// </summary>
    public interface IContentTypeController
    {
    }
}
