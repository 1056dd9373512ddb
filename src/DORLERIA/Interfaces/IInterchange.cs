namespace DORLERIA.Interfaces
{
    /// <summary>
    /// Content of an interchange attribute: the anchor and location of a change-set store that a
    /// namespace synchronizes with.
    /// </summary>
    public interface IInterchange
    {
        byte[] Anchor { get; }

        string Location { get; }
    }
}
