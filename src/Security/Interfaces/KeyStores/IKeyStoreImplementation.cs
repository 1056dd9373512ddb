/*
 * Full key-store implementation: a disposable service provider with a label, set up through label
 * and catalog initializers.
 */
using System;
using static Security.Interfaces.KeyStores.IKeyStoreService;

namespace Security.Interfaces.KeyStores
{
    public interface IKeyStoreImplementation : IServiceProvider, System.IDisposable, IKeyStoreInitializeLabel, IKeyStoreInitializeCatalog
    {
        string Label { get; }
    }
} // Security.Interfaces.KeyStores
