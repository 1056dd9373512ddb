/*
 * Plain holder of three public byte-array fields, C1, C2 and Q, with no behavior.
 */
namespace Security.Serialization
{
	public class KeyEncryptionCryptogramInformation
	{
		public byte[] C1;

		public byte[] C2;

		public byte[] Q;
	}
}
