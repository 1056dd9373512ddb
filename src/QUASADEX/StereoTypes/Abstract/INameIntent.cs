namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// An intent that concerns a name.
    /// </summary>
    public interface INameIntent
    {
    }
}
