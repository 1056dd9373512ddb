/*
 * Lets a type read and write itself through BERReader and BERWriter.
 */
namespace Serialization.BER
{
	public interface IBERSerializable
	{
		void ReadBer(BERReader reader);
		void WriteBer(BERWriter writer);
	}
}
