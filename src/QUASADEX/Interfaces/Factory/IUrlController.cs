namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the url commands of an execution target.
    /// </summary>
    public interface IUrlController
    {
    }
}
