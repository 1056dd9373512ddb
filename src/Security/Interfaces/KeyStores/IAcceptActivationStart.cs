namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// A password context state that implements this accepts the start of the activation.
    /// </summary>
    public interface IAcceptActivationStart
    {
    }
}
