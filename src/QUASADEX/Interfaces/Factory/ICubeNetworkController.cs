namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the cube network commands of an execution target.
    /// </summary>
    public interface ICubeNetworkController
    {
    }
}
