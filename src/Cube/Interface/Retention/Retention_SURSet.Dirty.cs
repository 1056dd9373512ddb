/*
 * Lists the retention report and receipt record types for NBCompact serialization and serves a map
 * from long keys to those types. The map is built once, on the first GetTypeMap call, by handing a
 * new instance to NBCompactTypeMapBuilder, which reads GetTypes. A record type missing from
 * GetTypes does not appear in the map.
 */
using Common;
using Serialization.NBCompact;
using System;
using System.Collections.Generic;

namespace Cube.Interface.Retention
{
    #region RetentionReportTypeSet

    public class RetentionReportTypeSet : ITypeSet
    {
        private static readonly Lazy<IReadOnlyDictionary<long, Type>> _typemap;

        static RetentionReportTypeSet()
        {
            // Lazy with a factory and no mode argument uses ExecutionAndPublication, so concurrent
            // first calls build the map only once.
            _typemap = new Lazy<IReadOnlyDictionary<long, Type>>(() => GenerateTypeMap());
        }

        private static IReadOnlyDictionary<long, Type> GenerateTypeMap()
        {
            return NBCompactTypeMapBuilder.GenerateTypeMap(new RetentionReportTypeSet());
        }

        /// <summary>
        /// Yields eleven types in a fixed order; the builder receives exactly these types and no
        /// others.
        /// </summary>
        public IEnumerable<Type> GetTypes()
        {
            yield return typeof(SURReportHeader);
            yield return typeof(SURReportCertificate);
            yield return typeof(SURRetentionStart);
            yield return typeof(SURRetentionEnd);
            yield return typeof(SURReportTrailer);
            yield return typeof(SURReportFooter);
            yield return typeof(SURReceiptHeader);
            yield return typeof(SURPolicyValuation);
            yield return typeof(SURItemValuation);
            yield return typeof(SURReceiptTrailer);
            yield return typeof(SURReceiptFooter);
        }

        public IReadOnlyDictionary<long, Type> GetTypeMap()
        {
            return _typemap.Value;
        }
    }

    #endregion
}
