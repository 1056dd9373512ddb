namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the web commands of an execution target.
    /// </summary>
    public interface IWebController
    {
    }
}
