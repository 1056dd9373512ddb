namespace QUASADEX.Interfaces.Internal
{
    /// <summary>
    /// A domain state that is validating.
    /// </summary>
    public interface IValidating
    {
    }
}
