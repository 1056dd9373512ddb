namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the help commands of an execution target.
    /// </summary>
    public interface IHelpController
    {
    }
}
