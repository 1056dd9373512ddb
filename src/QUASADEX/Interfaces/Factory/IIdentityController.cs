namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the identity commands of an execution target.
    /// </summary>
    public interface IIdentityController
    {
    }
}
