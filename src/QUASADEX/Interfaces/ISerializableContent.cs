namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Content that can be serialized.
    /// </summary>
    public interface ISerializableContent
    {
    }
}
