namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An element of a publication descriptor.
    /// </summary>
    public interface IPublicationElement
    {
    }
}
