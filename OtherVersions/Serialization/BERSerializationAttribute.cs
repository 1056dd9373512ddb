using System;
using Common;

namespace Serialization
{
	public class BERSerializationAttribute : TypeMapKeyAttribute // Attribute to set the TLV of a class
	{
		public BERSerializationAttribute(int tag) 
		{
			Tag = tag;
		}
		public readonly int Tag;
	}

}
