/*
 * Serializer whose tag map is built once, lazily, from CUBE4711ReplicationTypeSet and shared by
 * every instance; Initialize creates an instance and reads Map to force that build early.
 */
using Common;
using Serialization.S4450;
using Serialization;
using System;
using DRATAVEL.Configuration.Interfaces;

namespace DRATAVEL.Replication
{
	public class CUBE4711ReplicationSerializer : S4450SerializerBase
	{
		public override SerializationTagMap Map => _tagmap.Value;

		private static SerializationTagMap ValidateTagMap()
		{
			SerializationTagMap TmpM1;
			TmpM1 = new SerializationTagMap(new CUBE4711ReplicationTypeSet());
			return TmpM1;
		}

		private static readonly Lazy<SerializationTagMap> _tagmap = new Lazy<SerializationTagMap>(ValidateTagMap);

		public static void Initialize()
		{
			var X = new CUBE4711ReplicationSerializer().Map;
		}
	}
}
