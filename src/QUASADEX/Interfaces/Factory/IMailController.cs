namespace QUASADEX.Interfaces.Factory
{
    /// <summary>
    /// Controls the mail commands of an execution target.
    /// </summary>
    public interface IMailController
    {
    }
}
