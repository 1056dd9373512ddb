/*
 * Creates ephemeral or labelled static keys, computes a shared secret with a peer key, and derives
 * session key bytes.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreSecret: IKeyStoreService
    {
        Key CreateEphemeral();
        Key CreateStatic( string label );

        Key CalculateSecret( Key self, Key peer );

        byte[] DeriveSessionKey( Key seph, byte[] tweak = null );
    }
}
