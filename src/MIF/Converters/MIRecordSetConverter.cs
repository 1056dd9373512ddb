/*
 * Converts record sets whose descriptor has a CLR record type into untyped sets. Each item becomes
 * an MIRecord holding one value per column, read through MIRecordReader, and the copied columns
 * lose their Accessor. NormalizeDescriptor accepts a Type, resolved through MIDescriptorFactory,
 * or an existing descriptor, and throws for anything else.
 */
using System;
using System.Collections.Generic;
using MIF.Data;
using MIF.Data.RecordSets;
using MIF.Reader;
using MIF.Serialization;
using System.Linq;

namespace MIF.Converters
{
	public class MIRecordSetConverter
	{
		private static MIColumn CloneUnTyped(MIColumn c)
		{
			var result = c.Clone();
			// MemberwiseClone is shallow, so Accessor is cleared on the copy only and the source
			// descriptor keeps its own.
			result.Accessor = null;
			return result;
		}

		public static MIRecordSet MakeUnTyped(MIRecordSet argument)
		{
			MIRecordSet result;
			var desc = NormalizeDescriptor(argument.Descriptor);
			var type = desc.RecordType;
			if (type != null)
			{
				result = new MIRecordSet
				{
					Path = argument.Path,
					Flags = argument.Flags,
					TotalCount = argument.TotalCount,
					Offset = argument.Offset,
					Items = new List<object>()
				};
				var descriptor = result.Descriptor = new MIRecordDescriptor
				{
					TypeIdentifier = desc.TypeIdentifier ?? type.AssemblyQualifiedName,
					Fields = desc.Fields.Select(CloneUnTyped).ToList()
				};
				foreach (var item in argument.Items)
				{
					var record = new MIRecord() { Fields = new List<object>() };
					// Values are added in descriptor column order, so record.Fields[i] belongs to
					// descriptor.Fields[i].
					foreach (var c in desc.Fields)
					{
						record.Fields.Add(MIRecordReader.ReadFieldValue(type,c,item));
					}
					result.Items.Add(record);
				}
			}
			else
			{
				// A set without a record type is returned as the same instance, not copied.
				result = argument;
			}
			return result;
		}

		public static MIRecordDescriptor NormalizeDescriptor(object argument)
		{
			MIRecordDescriptor result;
			if (argument is Type type)
			{
				result = MIDescriptorFactory.Instance.GetDescriptor(type);
			}
			else if (argument is MIRecordDescriptor desc)
			{
				result = desc;
			}
			else
			{
				// A null argument matches neither pattern and also ends here.
				throw new ArgumentException($"E4106-37: MI record descriptor argument [{argument}] was not accepted.");
			}
			return result;
		}
	}
}
