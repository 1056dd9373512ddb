/*
 * Key handle variant that yields a password as raw bytes.
 */
namespace Security.Interfaces
{
	public interface IPasswordKeyHandle : IKeyHandle
	{
		byte[] GetPassword();
	}
}
