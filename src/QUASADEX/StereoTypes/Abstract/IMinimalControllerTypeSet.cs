namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// A type set that lists the minimal controllers.
    /// </summary>
    public interface IMinimalControllerTypeSet
    {
    }
}
