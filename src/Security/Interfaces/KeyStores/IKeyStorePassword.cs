/*
 * Key-store service that creates or reloads a secret Key from a label or user name and a password,
 * handing out or taking a byte array alongside, and sets the catalog encryption key.
 */
namespace Security.Interfaces.KeyStores
{
    public interface IKeyStorePassword : IKeyStoreService
    {
        Key CreatePasswordSecret(string label, string password, out byte[] a);
        Key LoadPasswordSecret(string upn, string password, byte[] a);

        void SetCatalogEncryptionKey(Key key);
    } // IKeyStorePassword
} // Security.Interfaces.KeyStores
