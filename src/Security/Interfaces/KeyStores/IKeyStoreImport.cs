/*
 * Key-store service that takes in a sequence of catalog key records.
 */
using Security.Interfaces.Catalogs;
using System.Collections.Generic;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreImport : IKeyStoreService
    {
        void ImportCatalogRecords(IEnumerable<CatalogKeyRecord> records);
    } // IKeyStoreImport
}
