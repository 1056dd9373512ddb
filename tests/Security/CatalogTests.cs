using Security.Interfaces;
using Security.Interfaces.Catalogs;
using Security.Interfaces.KeyStores;
using Security.Persistence;
using Xunit;

namespace DRATAVELHostProgram.Tests.Security;

public class CatalogTests
{
    [Fact]
    public void CommittedRecordsAreReadBackFromTheCatalogFile()
    {
        var folder = Path.Combine(Path.GetTempPath(), "catalog-" + Guid.NewGuid());
        Directory.CreateDirectory(folder);
        var parameters = new CatalogOpenParameters(new KeyStoreParameters(null) { Path = new Uri(folder).AbsoluteUri, Label = "store" });
        var record = new CatalogKeyRecord
        {
            KeyID = new byte[] { 1, 2, 3 },
            PublicKey = new byte[] { 4, 5, 6 },
            Labels = new[] { "device" },
            Qualifiers = new[] { "trustedkey" },
            Attributes = new[] { new CatalogAttribute { Kind = 2, Value = new byte[] { 7 } } },
        };

        // As a key store does, the catalog is loaded before it is changed.
        var catalog = new FileStorage().OpenCatalog(parameters);
        Assert.Empty(catalog.Read());
        catalog.Update(record);
        catalog.Commit();

        var read = new FileStorage().OpenCatalog(parameters).Read().Single();
        Assert.True(CatalogKeyRecordComparer.Equals(record, read));
        Directory.Delete(folder, true);
    }
}
