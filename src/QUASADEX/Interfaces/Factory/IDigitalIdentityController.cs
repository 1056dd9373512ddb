namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the digital identity commands of an execution target.
    /// </summary>
    public interface IDigitalIdentityController
    {
    }
}
