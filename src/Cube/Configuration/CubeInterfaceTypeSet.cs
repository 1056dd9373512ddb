/*
 * Supplies a fixed list of types through the Common.ITypeSet contract. GetTypes is an iterator, so
 * the sequence is produced afresh on each enumeration, always in the written order, and no state
 * is kept between calls.
 */
using Cube.Interface;
using Cube.Interface.Network;
using System;
using System.Collections.Generic;

namespace Cube.Configuration
{
    /* --------------------------------------------------------------------- */
    ///
    /// CubeInterfaceTypeSet
    ///
    /// <summary>
    /// Core Cube システムにおいて、ネットワーク上でやり取り可能な型を
    /// 定義します。
    /// </summary>
    ///
    /* --------------------------------------------------------------------- */
    public class CubeInterfaceTypeSet : Common.ITypeSet
    {
        /* ----------------------------------------------------------------- */
        ///
        /// GetTypes
        ///
        /// <summary>
        /// ネットワーク上でやり取り可能なインターフェースに対応する型の
        /// 列挙を取得します。
        /// </summary>
        ///
        /* ----------------------------------------------------------------- */
        public IEnumerable<Type> GetTypes()
        {
            // The list mixes interfaces such as IProvider with concrete parameter and result types
            // such as AttachmentParameters, so a consumer cannot assume every entry is an
            // interface.
            yield return typeof(Interface.Security.IAttachmentSigner);
            yield return typeof(IProvider);
            yield return typeof(IProviderMark);
            yield return typeof(Interface.Consensus.IRoutingEntry);
            yield return typeof(AttachmentParameters);
            yield return typeof(AttachmentQuery);
            // The retention policy type and its RetentionPolicyKind enum are listed separately;
            // listing a type does not bring in the types it refers to.
            yield return typeof(Interface.Retention.RetentionPolicy);
            yield return typeof(AttachmentSignature);
            yield return typeof(HeadResult);
            yield return typeof(AccessControl);
            yield return typeof(Interface.Retention.RetentionPolicyKind);
            yield return typeof(StreamDigestCollection);
            yield return typeof(HeadParameters);
            yield return typeof(PutParameters);
            yield return typeof(DataStorageBinding);
            yield return typeof(INetworkNotificationManager);
            yield return typeof(IConsensusNode);
            yield return typeof(ICubeRestHandler);
            yield return typeof(Interface.Factory.ICubeUdpAdapter);
            yield return typeof(Interface.Rest.IRestNotifyWaiter);
            // This is the last of twenty-one entries, so a type added below this line is yielded
            // last.
            yield return typeof(NetworkProtocolIdentifier);
        }
    }
}
