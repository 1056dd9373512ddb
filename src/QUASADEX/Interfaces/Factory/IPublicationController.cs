namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the publication commands of an execution target.
    /// </summary>
    public interface IPublicationController
    {
    }
}
