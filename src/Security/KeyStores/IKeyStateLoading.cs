namespace Security.KeyStores
{
    /// <summary>
    /// States of a key being loaded: changes stay in memory and queue nothing.
    /// </summary>
    public interface IKeyStateLoading
    {
    }
}
