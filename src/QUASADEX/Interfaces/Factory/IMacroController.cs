namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the macro commands of an execution target.
    /// </summary>
    public interface IMacroController
    {
    }
}
