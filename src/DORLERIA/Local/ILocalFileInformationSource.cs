namespace DORLERIA.Local
{
    /// <summary>
    /// A container which offers object access to a file's information
    /// </summary>
    public interface ILocalFileInformationSource
    {
        /// <summary>
        /// File information for this source.
        /// </summary>
        LocalFileInformation LocalInfo { get; }
    }
}
