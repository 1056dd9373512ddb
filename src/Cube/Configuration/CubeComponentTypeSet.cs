using System;
using System.Collections.Generic;

using Common;
using Cube.Attributes;
using Cube.Comparers;
using Cube.Consensus.States;
using Cube.Converters;
using Cube.Database.Media;
using Cube.Extensions;
using Cube.Interface;
using Cube.Interface.Mark;
using Cube.Interface.Monitoring;
using Cube.Security;
using Cube.Selection;
using Cube.Statistics;

namespace Cube.Configuration
{
    /// <summary>
    /// These attributes name extension and attribute types so their assemblies are pulled in even
    /// when resolution fails to load them; repeated entries add no new type.
    /// </summary>
    [IncludeType(typeof(BitsExtension))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(IMasterListExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(IRoutingEntryExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(RoundStateExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(AttachmentRecordExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(AttachmentRecordExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(NotSerializedAttribute))] // when BitExtensions is null because of an AssemblyResolver freak.
    [IncludeType(typeof(IMessageExtensions))] // when BitExtensions is null because of an AssemblyResolver freak.

    public class CubeComponentTypeSet : ITypeSet
    {
        public IEnumerable<Type> GetTypes()
        {
            // This list fixes the types the set registers for serialization; a type missing here
            // is not registered through this set.
            yield return typeof(BitStatistics);
            yield return typeof(Cube.Statistics.DoubleStatistics);
            yield return typeof(CubeMethod);
            yield return typeof(CubeMethodConverter);
            yield return typeof(CubeRetentionPolicyConverter);
            yield return typeof(RetentionParameterConverter);
            yield return typeof(Cube.Interface.Contingent.NodeContingentParameterName);
            yield return typeof(Cube.Security.ProviderSecurityContext);
            yield return typeof(KeySetEnumeration);
            yield return typeof(MarkAttachElement);
            yield return typeof(MarkMasterRefreshElement);
            yield return typeof(MediaWriteResult);
            yield return typeof(Cube.Validation.ProviderValidator);
            yield return typeof(Cube.Comparers.CommunicationEndPointComparer);
            // ServiceCertificateSignatureFormatter is yielded twice, so consumers of GetTypes can
            // meet the same type more than once.
            yield return typeof(ServiceCertificateSignatureFormatter);
            yield return typeof(ChannelPerformanceAggregator);
            yield return typeof(Cube.Converters.BulkDataTraceFormatter);
            yield return typeof(CyclePriority);
            yield return typeof(ServiceCertificateSignatureFormatter);
            yield return typeof(ServiceCertificateSignatureValidator);
            yield return typeof(IAdapterSecurityEntry);
        }
    }
}
