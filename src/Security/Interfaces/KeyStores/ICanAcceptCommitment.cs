namespace Security.Interfaces.KeyStores
{
    /// <summary>
    /// A password context state that implements this accepts the client's commitment.
    /// </summary>
    public interface ICanAcceptCommitment
    {
    }
}
