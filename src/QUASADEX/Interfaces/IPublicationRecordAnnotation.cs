namespace QUASADEX.Interfaces
{
    /// <summary>
    /// An annotation of a publication record.
    /// </summary>
    public interface IPublicationRecordAnnotation
    {
    }
}
