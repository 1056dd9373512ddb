/*
 * Accumulates written bytes or another child's state, and Value exposes the result.
 */
namespace Security.Interfaces.Algorithms
{
    public interface IGHASHChild
    {
        void Write(byte[] data);

        void Write(byte[] data, int offset, int length);

        void Write(IGHASHChild child);

        byte[] Value { get; }
    }
}
