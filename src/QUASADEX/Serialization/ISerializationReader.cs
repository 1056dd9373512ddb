/*
 * Extends INBReader with object reads, with or without an already-read id.
 */
using Common;

namespace QUASADEX.Serialization
{
	public interface ISerializationReader : INBReader
	{
		object ReadObject();
		object ReadObject(long id);
	}
}
