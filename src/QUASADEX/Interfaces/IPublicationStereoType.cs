namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A stereotype that describes a publication.
    /// </summary>
    public interface IPublicationStereoType
    {
    }
}
