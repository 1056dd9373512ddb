namespace Security.KeyStores.States
{
    /// <summary>
    /// A new key object, before its identifier is assigned.
    /// </summary>
    public class KeyInitialState : KeyPersistState
    {
    }
}
