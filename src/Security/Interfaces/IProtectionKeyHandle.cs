/*
 * Symmetric key handle exposing raw key bytes, plus a static-IV interface taking a caller buffer.
 */
namespace Security.Interfaces
{
    public interface ISymmetricKeyHandle : IKeyHandle
    {
        byte[] GetKey();
    }

    public interface ISymmetricKeyStaticIV
    {
        void GetIV(byte[] bytes);
    }
}
