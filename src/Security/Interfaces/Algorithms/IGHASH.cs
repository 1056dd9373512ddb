/*
 * Root hash that adds authenticated data, child creation and tag computation.
 */
namespace Security.Interfaces.Algorithms
{
    public interface IGHASH : IGHASHChild
    {
        void WriteAuthenticationData(byte[] authdata);

        IGHASHChild CreateChild();

        byte[] ComputeTag(byte[] ktag);
    }
}
