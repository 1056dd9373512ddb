/*
 * Attachment anchor plus subscriptions to byte-array notifications; Subscribe returns an object
 * that UnSubscribe takes back.
 */
using System;
using Common;

namespace QUASADEX.Interfaces
{

[ObjectFactory]
public interface IAttachmentHandle : IServiceProvider
{
    byte[] Anchor { get; }

    object Subscribe(Action<byte[]> notifyaction);
    void UnSubscribe(object handle);
}
}
