namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// A stereotype of an object that accepts a files container.
    /// </summary>
    public interface IAcceptFilesContainer
    {
    }
}
