namespace QUASADEX.Interfaces
{
    /// <summary>
    /// The syntax of a condition that a command tests.
    /// </summary>
    public interface IConditionSyntax
    {
    }
}
