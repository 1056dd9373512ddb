namespace DORLERIA.Interfaces
{
    /// <summary>
    /// Stream content whose description is fixed once stored, so a copy can be taken from its values
    /// alone without reading the stream again.
    /// </summary>
    public interface IStaticStreamContent : IStreamContent
    {
    }
}
