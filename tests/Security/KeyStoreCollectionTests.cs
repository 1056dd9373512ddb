using Common;
using Security;
using Security.Configuration;
using Security.Exceptions;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class KeyStoreCollectionTests
{
    [Fact]
    public void AStoreOfTheCollectionIsOpenedByItsLabelAndKeepsItsKeys()
    {
        var folder = Path.Combine(Path.GetTempPath(), "collection-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        var parameters = new KeyStoreParameters(new DefaultLocalFileKeyStoreConfiguration())
        {
            Path = folder,
            ProtectionFactory = KeyStoreConfigurationDefaults.CreateDeviceProtection(),
        };

        byte[] id;
        using (var collection = new KeyStoreCollection(parameters))
        {
            var store = collection.Lookup("alice", true);
            Assert.Same(store, collection.Lookup("alice", false));
            id = store.GetService<IKeyStoreSecret>().CreateStatic("alice:key").ID;
        }

        using (var collection = new KeyStoreCollection(parameters))
        {
            Assert.Throws<KeyStoreLabelException>(() => collection.Lookup("bob", false));
            Assert.Equal(id, collection.Lookup("alice", false).GetService<IKeyStoreLoad>().OpenStatic("alice:key").ID);
        }
    }

    [Fact]
    public void ANestedMethodContextTranslatesAKeyOfItsStore()
    {
        var store = new KeyStoreFactory().CreateKeyStore(new KeyStoreParameters(new DefaultVolatileKeyStoreConfiguration()) { Label = "nested" });
        var key = store.CreateStatic("nested:key");

        using (new MethodContext((KeyStore)store))
        using (var nested = new MethodContext((KeyStore)store))
        {
            nested.TranslateKey(key, out ECKeyObject seo);
            Assert.Equal(key.ID, seo.GetKey().ID);
        }
    }
}
