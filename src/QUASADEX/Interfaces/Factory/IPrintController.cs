namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the print commands of an execution target.
    /// </summary>
    public interface IPrintController
    {
    }
}
