namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// A stereotype of a workspace item.
    /// </summary>
    public interface IWorkspaceItemStereoType
    {
    }
}
