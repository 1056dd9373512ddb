/*
 * Builds and caches, per CLR type, a record descriptor listing one column for each writable field
 * or property. GetDescriptor checks the cache under its lock and calls BuildRecordDescriptor on a
 * miss. That method turns each member into a column through ConvertColumn, which maps the member's
 * type to an MIDataType and reads display settings from attributes. A member of unmapped type
 * makes the build throw, and nothing is cached for that type.
 */
using Common;
using MIF.Data.Attributes;
using MIF.Data.RecordSets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MIF.Serialization
{
    public class MIDescriptorFactory
    {
        public static MIDescriptorFactory Instance => _instance.Value;

        public MIDescriptorFactory()
        {
            _cache = new Dictionary<Type, MIRecordDescriptor>();
        }

        public MIRecordDescriptor GetDescriptor(Type type)
        {
            MIRecordDescriptor record;

            // The build runs inside the lock, so each type's descriptor is built at most once,
            // though concurrent callers wait for it.
            lock (_cache)
            {
                if (!_cache.TryGetValue(type, out record))
                {
                    // If a member has an unsupported type, the exception leaves before Add runs,
                    // so each later call tries the build again and throws again.
                    record = BuildRecordDescriptor(type);

                    _cache.Add(type, record);
                }
            }

            return record;
        }

        private MIRecordDescriptor BuildRecordDescriptor(Type type)
        {
            var record = new MIRecordDescriptor()
            {
                RecordType = type,
                Fields = type.GetDataMembers().
                    Where(e => !e.IsReadOnly).
                    Select(ConvertColumn).
                    ToList()
            };

            return record;
        }

        private MIColumn ConvertColumn(FieldOrPropertyMember member)
        {
            var column = new MIColumn()
            {
                Name = member.Name,
                Accessor = member
            };

            // The column's data type is written straight through the out argument; failure means
            // the member's type has no mapping.
            if (!ConvertDataType(member.Type, out column.DataType))
                throw  new NotSupportedException($"E4096-05: MI data-type [{member.Type}] member [{member.Info.DeclaringType.FullName}.{member.Name}] was not supported.");

            var descriptor = member.Info.GetCustomAttribute<ColumnDescriptorAttribute>();
            // When ColumnDescriptorAttribute is present it supplies all display settings, and the
            // separate template and hidden attributes are not consulted.
            if (descriptor!=null)
            {
                column.CellTemplate = descriptor.CellTemplate;
                // Default visibility maps to no flag; only hidden-by-default adds
                // Hidden.
                column.Flags |= descriptor.IsVisibleByDefault ? 0 : MIColumnFlags.Hidden;
                column.TextAlign = descriptor.TextAlign;
                column.LabelRID = descriptor.Label;
                column.Width = descriptor.Width;
            } else
            {
                column.CellTemplate = ExtractCellTemplate(member);
                // Without the descriptor attribute, only the presence of MIColumnHiddenAttribute
                // hides the column, and width, alignment and label keep their defaults.
                column.Flags |= member.Info.GetCustomAttribute<MIColumnHiddenAttribute>() == null ? 0 : MIColumnFlags.Hidden;
            }

            return column;
        }

        private string ExtractCellTemplate(FieldOrPropertyMember member)
        {
            return member.Info.GetCustomAttribute<MICellTemplateAttribute>()?.TemplateKey;
        }

        private bool ConvertDataType(Type type, out MIDataType result)
        {
            result = MIDataType.Unspecified;

            if (type.IsValueType)
            {
                // Only these exact value types map; Nullable<int> is a value type but matches none
                // of them, so it stays Unspecified and is rejected.
                if (type == typeof(int))
                    result = MIDataType.MI_INT32;

                else if (type == typeof(long))
                    result = MIDataType.MI_INT64;

                else if (type == typeof(DateTime))
                    result = MIDataType.MI_DATETIME;

                else if (type == typeof(bool))
                    result = MIDataType.MI_BOOLEAN;

                else if (type == typeof(double))
                    result = MIDataType.MI_DOUBLE;

                else if (type == typeof(TimeSpan))
                    result = MIDataType.MI_TIMESPAN;
            }
            else
            {
                // string and byte[] are tested before the interface checks, so a type such as
                // List<string> maps to MI_STRING_LIST and Exception subclasses to MI_EXCEPTION.
                if (type == typeof(string))
                    result = MIDataType.MI_STRING;

                else if (type == typeof(byte[]))
                    result = MIDataType.MI_BINARY;

                else if (typeof(IEnumerable<string>).IsAssignableFrom(type))
                    result = MIDataType.MI_STRING_LIST;

                else if (typeof(Exception).IsAssignableFrom(type))
                    result = MIDataType.MI_EXCEPTION;
            }

            return result != MIDataType.Unspecified;
        }

        private readonly Dictionary<Type, MIRecordDescriptor> _cache;

        private static readonly Lazy<MIDescriptorFactory> _instance = new Lazy<MIDescriptorFactory>(() => new MIDescriptorFactory());
    }
}
