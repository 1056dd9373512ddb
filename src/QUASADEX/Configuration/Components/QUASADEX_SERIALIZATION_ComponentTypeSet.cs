/*
 * Exposes a fixed static list of nine serialization-related types through ITypeSet; GetTypes
 * returns the same array instance on every call.
 */
using System;
using System.Collections.Generic;
using QUASADEX.Serialization;
using QUASADEX.Serialization.Assets;
using Common;

namespace QUASADEX.Configuration.Components
{
	public class QUASADEX_SERIALIZATION_ComponentTypeSet : ITypeSet
	{
		public IEnumerable<Type> GetTypes() => _types;

		private static readonly Type[] _types = { typeof(AssetStoreSource), typeof(BinarySerializer), typeof(CJSerializer), typeof(ContentReferenceSerializer), typeof(CRSerializer), typeof(CRSerializerExtensions), typeof(CommandTypeSetBuilder), typeof(CXWriter), typeof(DebugJsonSerializer) };
	}
}
