namespace QUASADEX.Interfaces
{
    /// <summary>
    /// A command that may take long to run.
    /// </summary>
    public interface ICommandMayBeSlow
    {
    }
}
