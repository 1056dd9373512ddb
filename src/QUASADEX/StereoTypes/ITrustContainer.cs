namespace QUASADEX.StereoTypes
{
    /// <summary>
    /// An object that holds trust collections.
    /// </summary>
    public interface ITrustContainer
    {
    }
}
