namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the security commands of an execution target.
    /// </summary>
    public interface ISecurityController
    {
    }
}
