/*
 * Defines the record set that carries query data, plus factory methods that build one. A set pairs
 * a path and flags with a descriptor from MIDescriptorFactory and a list of items stored as
 * objects. IsTyped reports whether the descriptor names a CLR record type, and
 * MIRecordSetConverter uses that to decide whether to untype a set.
 */
using System.Collections.Generic;
using System.Linq;
using MIF.Data.RecordSets;
using MIF.Serialization;
using System;

namespace MIF.Data
{
    public class MIRecordSet
    {
        public string Path ;

        public MIRecordDescriptor Descriptor ;

        public MIRecordSetFlags Flags ;

        /// <summary>
        /// Holds CLR objects while the set is typed, and MIRecord instances after
        /// MIRecordSetConverter.MakeUnTyped.
        /// </summary>
        public List<Object> Items;

        public int TotalCount;

        public int Offset;

		public bool IsCollection => (this.Flags & MIRecordSetFlags.Collection) != 0;

        public bool IsSingleRecord => (this.Flags & MIRecordSetFlags.SingleRecord) != 0;

        /// <summary>
        /// False when Descriptor is null or its RecordType is null.
        /// </summary>
        public bool IsTyped => this.Descriptor?.RecordType != null;
	}

    public static class MIRecordSetFactory
    {
        public static MIRecordSet Create<T>(string path,IEnumerable<T> items, MIRecordSetFlags flags = MIRecordSetFlags.None)
        {
            return new MIRecordSet()
            {
                Path = path,
                Flags = flags,
                Descriptor = MIDescriptorFactory.Instance.GetDescriptor(typeof(T)),
                Items = new List<Object>(items.Cast<Object>())
            };
        }
        /// <summary>
        /// Items is left null here. CreateCollection assigns it afterwards.
        /// </summary>
        public static MIRecordSet Create(string path,Type type = null, MIRecordSetFlags flags = MIRecordSetFlags.None)
        {
            return new MIRecordSet()
            {
                Path = path,
                Flags = flags,
                Descriptor = MIDescriptorFactory.Instance.GetDescriptor(type)
            };
        }

        public static MIRecordSet CreateSelf<T>(T argument)
        {
            return new MIRecordSet()
            {
                Path = ".",
                Flags = MIRecordSetFlags.SingleRecord,
                Descriptor = MIDescriptorFactory.Instance.GetDescriptor(typeof(T)),
                Items = new List<object>() { argument }
            };
        }

		public static MIRecordSet CreateCollection(params MICollection[] items)
		{
			var result = Create(
				"Collection",
				typeof(MICollection),
				flags: MIRecordSetFlags.Collection
			);
			// With no arguments, params supplies an empty array, so Items becomes an empty list
			// rather than null.
			result.Items = items.Cast<Object>().ToList();
			return result;
		}

	}
}
