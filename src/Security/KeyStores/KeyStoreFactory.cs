/*
 * Builds a ready key store from KeyStoreParameters: it instantiates the configured storage and
 * store types by reflection, sets the remote location, label and optional private-key protection,
 * then opens the catalog, optionally protects it, and attaches it, which loads its keys. A
 * configuration without storage is rejected. If any step throws, the partly built store is
 * disposed; the caller owns the store only on success.
 */
namespace Security.KeyStores
{
using Security.Exceptions;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Interfaces.Catalogs;
using System;
using Common;
using Security.Diagnostics;

public class KeyStoreFactory
{
    // -----
    static void Trace(bool condition, LogSeverity severity, string message, params object[] data)
    {
        if (condition) Log.Create(severity).WithHeader("[{0,-30}] {1}", nameof(KeyStoreFactory), message).WithData(data).Submit();
    }

    public IKeyStore CreateKeyStore(KeyStoreParameters ksp)
    {
        // ks holds the store while it is being configured; it is cleared after success so the
        // finally block disposes only a store that failed.
        IKeyStore ks = null;
        IKeyStore result = null;
        try
        {
            var configuration = ksp.Configuration;
            // Storage is resolved first, so a path given without storage fails before any store is
            // created.
            var storage = ValidateStorage(configuration, ksp.Path);

            ks = ValidateStore(configuration);

            // configure the store first

            // set the configured remote-location
            if (ks is IKeyStoreInitializeRemoteLocation ksrl)
            {
                ksrl.SetRemoteLocation(ksp.RemoteLocation);
            }

            // set key store label, should be different for each instance
            ((IKeyStoreInitializeLabel)ks).SetLabel(ksp.Label);

            // protection for the private keys in the key-store
            IProtectionFactory factory = ksp.ProtectionFactory;
            if (factory is not null)
            {
                if (ks is IKeyStoreInitializeProtection initprotection)
                {
                    // The private-key protection is built from a fixed byte frame, separate from
                    // the one used for the catalog's stream protection below.
                    var initframe = "quasadex:protection:UBMUOMZH2XOQNCX24EIN3LMEHHIEDTTP".ToUTF8();
                    var protection = factory.CreateProtocolProtection(initframe, null);
                    initprotection.SetProtection(protection);
                }
                else
                {
                    throw new KeyStoreConfigurationException("E2173-09: key store does not support " + nameof(IKeyStoreInitializeProtection).SQLIDQuote() + ".");
                }
            }

            // storage with catalog is optional
            if (storage is not null)
            {
                var catalog = storage.OpenCatalog(new CatalogOpenParameters(ksp));
                // Outer catalog protection is applied only when the catalog supports it, a
                // protection factory exists and the parameters enable it.
                if (catalog is ICatalogProtection acp && factory is not null && ksp.EnableOuterProtection)
                {
                    var initframe = "quasadex:protection:P2GRZMK66ULZW5SYBO4KVPX54NXKSURU".ToUTF8();
                    var protection = factory.CreateStreamProtection(initframe, null);
                    acp.SetProtection(protection, null);
                }

                // Label and protection are already in place when UseCatalog loads the catalog's
                // records.
                ks.GetService<IKeyStoreInitializeCatalog>().UseCatalog(catalog);

                if (ClassTrace.IsTraceEnabled(typeof(KeyStoreTraceFlag)))
                {
                    Log.CreateDebug().WithHeader("[KeyStoreFactory] created keystore [{0}] with catalog [{1}] => {2}.",
                        ks.GetType().Name, catalog.GetType().Name, ks
                        ).Submit();
                }
            }
            else
            {
                // this would imply the key-store private part SHALL be created as volatile storage only (never persisted)
                throw new NotImplementedException("E3318-04: security storage required.");
            }
            result = ks;
            ks = null;
        }
        finally
        {
            ks?.Dispose();
        }

        return result;
    }

    private IKeyStore ValidateStore(KeyStoreConfiguration configuration)
    {
        // Activator.CreateInstance(Type) requires a public parameterless constructor and throws
        // otherwise.
        var instance = Activator.CreateInstance(configuration.Implementation);
        if (instance is IKeyStore typedstore)
        {
            return typedstore;
        }
        else
        {
            throw new KeyStoreConfigurationException("E2060-12: type [" + configuration.Implementation.FullName + "] does not support [IKeyStore] interface.");
        }
    }

    private ISecurityStorage ValidateStorage(KeyStoreConfiguration configuration, string path)
    {
        if (configuration.Storage is not null)
        {
            // A direct cast: a configured type that does not implement ISecurityStorage throws
            // InvalidCastException.
            var storage = (ISecurityStorage)Activator.CreateInstance(configuration.Storage);
            return storage;
        }
        else if (path is not null)
        {
            throw new KeyStoreConfigurationException("E2173-08: path was specified but no storage is configured.");
        }
        else
        {
            return null;
        }
    }
}
}
