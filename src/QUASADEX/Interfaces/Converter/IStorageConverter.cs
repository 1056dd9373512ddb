/*
 * Declares conversions among storage forms: parsing and building StorageLocator values, and
 * resolving storage handles, cube storage, volumes, providers and service locators. It also turns
 * handles or arguments back into URIs and status items. Several members need no IExecutionContext,
 * such as ParseLocatorURI, ConvertToStorageURI and ConvertToStatus.
 */
using System;

using Common;

using Security;
using Security.Protection;

using Cube.Interface;

using QUASADEX.Commands;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands.Storage.Locators;
using QUASADEX.Commands.Storage.Results;

using DORLERIA;

namespace QUASADEX.Interfaces.Converter
{
    [Common.ObjectFactoryAttribute]
    public interface IStorageConverter
    {
        StorageLocator ParseLocatorURI(string argument);

        StorageLocator ConvertToStorageLocator(IExecutionContext ec, object argument);

        IStorageHandle ConvertToStorageHandle(IExecutionContext ec, object argument);

        ICubeStorage ConvertToCubeStorage(IExecutionContext ec, object argument, object actor);

        /// <summary>
        /// ConvertToAdapterStorageLocator is overloaded. This form takes an object argument and a
        /// validated flag defaulting to false and returns AdapterStorageLocator. The other form
        /// takes a NetworkEndPointDescriptor and returns UnboundStorageLocator.
        /// </summary>
        AdapterStorageLocator ConvertToAdapterStorageLocator(IExecutionContext ec, object argument, bool validated = false);

        UnboundStorageLocator ConvertToAdapterStorageLocator(NetworkEndPointDescriptor argument);

        ServiceLocator ConvertToServiceLocator(IExecutionContext ec, object argument);

        IVolumeObject ConvertToVolume(IExecutionContext ec, object argument);
        
        string ConvertToURIViaLocator(IStorageHandle handle);

        String ConvertToStorageURI(object argument);

        StorageStatusItem ConvertToStatus(IStorageHandle storagehandle);

        IProvider ConvertToStorageProvider(IExecutionContext ec, object argument);
    }
}
