namespace QUASADEX.Interfaces
{
    /// <summary>
    /// Identifies a variable of the session.
    /// </summary>
    public interface IVariableIdentifier
    {
    }
}
