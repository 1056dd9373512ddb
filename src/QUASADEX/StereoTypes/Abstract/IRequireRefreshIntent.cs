namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// An intent that requires its principal to be refreshed.
    /// </summary>
    public interface IRequireRefreshIntent
    {
    }
}
