namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the activation commands of an execution target.
    /// </summary>
    public interface IActivationController
    {
    }
}
