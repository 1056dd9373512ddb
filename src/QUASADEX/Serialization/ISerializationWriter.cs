/*
 * Adds whole-object writes to INBWriter; ObjectArraySerializer emits each element through it.
 */
using Common;

namespace QUASADEX.Serialization
{
	public interface ISerializationWriter : INBWriter
	{
		void WriteObject(object obj);
	}
}
