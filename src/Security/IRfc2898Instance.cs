/*
 * Source of derived bytes, where GetBytes returns the requested number.
 */
namespace Security
{
    public interface IRfc2898Instance
    {
        byte[] GetBytes(int length);
    }
}
