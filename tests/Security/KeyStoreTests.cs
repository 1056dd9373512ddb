using System.Security.Cryptography;
using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.KeyStores;
using Security.Persistence;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class KeyStoreTests
{
    /// <summary>
    /// Test helpers: the first commit holds the key store's abstract layer only; these keys are
    /// their public bytes, identified by their SHA-256.
    /// </summary>
    sealed class BytesKeyStore : KeyStore
    {
        protected override KeyObject OImportKey(object what, byte[] rawdata) => new BytesKey(this, rawdata);
    }

    sealed class BytesKey : KeyObject
    {
        readonly byte[] _raw;

        public BytesKey(KeyStore store, byte[] raw) : base(store)
        {
            _raw = raw;
            KeyID = SHA256.Create().ComputeHash(raw);
        }

        public override bool HasPrivate => false;
        public override Key GetKey() => new Key { ID = KeyID, RawData = _raw };
        protected override byte[] ExportPublic() => _raw;
        protected override byte[] ExportPrivate() => _raw;
        public override void Merge(KeyObject oseo) { }
    }

    [Fact]
    public void LabelledKeyIsWrittenToTheCatalogAndLoadedByTheNextStore()
    {
        var folder = Path.Combine(Path.GetTempPath(), "keystore-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        var parameters = new CatalogOpenParameters(new KeyStoreParameters(null) { Path = new Uri(folder).AbsoluteUri, Label = "store" });

        var first = new BytesKeyStore();
        first.UseCatalog(new FileStorage().OpenCatalog(parameters));
        using (new MethodContext(first))
        {
            first.MImportKey(null, new byte[] { 1, 2, 3 }).AddLabel("device");
        }

        var second = new BytesKeyStore();
        second.UseCatalog(new FileStorage().OpenCatalog(parameters));
        var info = second.GetKeyInfos().Single();

        Assert.Equal(new[] { "device" }, info.Labels);
        Assert.Equal(new byte[] { 1, 2, 3 }, info.Key.RawData);
        Directory.Delete(folder, true);
    }
}
