namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the diagnose commands of an execution target.
    /// </summary>
    public interface IDiagnoseController
    {
    }
}
