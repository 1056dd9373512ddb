using System;
using Common;

namespace Serialization.BER
{
	/// <summary>
	/// The listed types are taken by this attribute and not by scanning.
	/// </summary>
	[IncludeType(typeof(BERExtensions))] // has types that we don't want to safe scan
	public class BERTypeSet
	{
		readonly static System.Type[] _types = new Type[]
		{
			typeof(BERSerializationAttribute),
			typeof(BERReader),
			typeof(BERWriter),
			typeof(BERSerializer),
			typeof(IBERSerializable),
		};
	}
}
