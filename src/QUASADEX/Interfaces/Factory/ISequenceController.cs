namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the sequence commands of an execution target.
    /// </summary>
    public interface ISequenceController
    {
    }
}
