/*
 * Combines the node, addressing, transmission, quality sink, transmission context and operation
 * host roles. It adds connecting by endpoint or cluster manifest, waiting until ready, registering
 * applications, and message listeners. RegisterMessageListener returns an Object key of the kind
 * UnRegisterMessageListener takes.
 */
using System;

using Cube.Interface;
using Cube.Interface.Consensus;
using Cube.Interface.Network;

namespace QUASADEX.Interfaces.Factory
{
    [Common.ObjectFactoryAttribute]
    public interface ICubeClusterClient :
        INode,
        IObjectWithAddress,
        INodeTransmission,
        INodeQualitySink,
        ITransmissionContext,
        IOperationHost
    {
        void Connect(CommunicationEndPoint cep);

        void Connect(ClusterManifest manifest);
        
        Boolean WaitReady();

        void RegisterApplication(Object application, Object context);

        Object RegisterMessageListener(Action<IMessage> callback, Func<IMessage, bool> filter);

        void UnRegisterMessageListener(Object key);
    }
}
