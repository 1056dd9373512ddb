namespace QUASADEX.StereoTypes.Abstract
{
    /// <summary>
    /// A stereotype that can be selected in the workspace.
    /// </summary>
    public interface ISelectableStereoType
    {
    }
}
