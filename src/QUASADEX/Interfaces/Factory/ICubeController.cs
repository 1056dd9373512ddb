namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the cube commands of an execution target.
    /// </summary>
    public interface ICubeController
    {
    }
}
