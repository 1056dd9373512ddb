/*
 * Writes each element of an object sequence through WriteObject and ends with a 0 marker; reading
 * collects objects until a 0 id, then converts them to the collection type given at construction,
 * either an array of its element type or a List built from its first generic argument.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using QUASADEX.Attributes;
using QUASADEX.Serialization.Binary.Abstract;

namespace QUASADEX.Serialization.Binary.Values
{
	internal class ObjectArraySerializer : ValueSerializer
	{
		public override SyntaxIdentifier ID => SyntaxIdentifier.ObjectArray;
		public Type CollectionType { get; private set; }
		public ObjectArraySerializer(Type type)
		{
			CollectionType = type ?? typeof(IEnumerable<object>);
		}

		public override void Write(object value, ISerializationWriter writer)
		{
			// Covariance lets reference-type arrays and lists pass this cast; an int[] does not
			// and throws InvalidCastException.
			var values = (System.Collections.Generic.IEnumerable<object>)value;
			foreach (var x in values)
			{
				writer.WriteObject(x);
			}

			// Read stops at the first id equal to 0, so this 0 marks the end.
			writer.WriteNumber(0);
		}

		public override object Read(ISerializationReader reader)
		{
			long id;
			var lst = new List<object>();
			while ((id = reader.ReadNumber()) != 0)
			{
				lst.Add(reader.ReadObject(id));
			}
			if (CollectionType.IsArray) {
				var elem = CollectionType.GetElementType();
				var arr = Array.CreateInstance(elem, lst.Count);
				for (int i = 0; i < lst.Count; i++) arr.SetValue(lst[i], i);
				return arr;
			}
			else {
				// generics -> List<T>
				var arg = CollectionType.GetGenericArguments().First();
				var listType = typeof(List<>).MakeGenericType(arg);
				var list = Activator.CreateInstance(listType);
				var add = listType.GetMethod("Add");
				foreach (var x in lst) add.Invoke(list, new object[] { x });
				return list;
			}
		}
	}
}
