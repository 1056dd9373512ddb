namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the authority commands of an execution target.
    /// </summary>
    public interface IAuthorityController
    {
    }
}
