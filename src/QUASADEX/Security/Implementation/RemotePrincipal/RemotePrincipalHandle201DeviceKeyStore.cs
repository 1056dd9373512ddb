/*
 * Supplies the device principal's key store as this handle's key store, fetched lazily the first
 * time it is used.
 */
using System;

using Common;
using Common.Tokenization;

using Security;
using Security.Interfaces;
using Security.Interfaces.KeyStores;
using Security.Serialization;

using QUASADEX.Security.Abstract;

using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.RuntimeTypes;

using QUASADEX.Commands;
using QUASADEX.Commands.Security;
using QUASADEX.Diagnostics;
using QUASADEX.Security.Principals;

namespace QUASADEX.Security.Implementation.RemotePrincipal
{
    internal abstract class RemotePrincipalHandle201DeviceKeyStore : RemotePrincipalHandle200
    {
        private readonly Lazy<IKeyStoreHandle> _devicekeystore;
        public sealed override IKeyStoreHandle KeyStore => _devicekeystore.Value;

        protected RemotePrincipalHandle201DeviceKeyStore(IExecutionTarget et) : base(et)
        {
            _devicekeystore = new Lazy<IKeyStoreHandle>(AcquireDeviceKeyStore);
        }

        /// <summary>
        /// Lazy runs this once, on the first read of KeyStore; AddRef makes the handle hold its own
        /// counted reference to the store it hands out.
        /// </summary>
        private IKeyStoreHandle AcquireDeviceKeyStore()
        {
            var kss = this.DevicePrincipal.GetService<IKeyStoreHandle>();
            kss.AddRef();

            return (kss);
        }
    }
}
