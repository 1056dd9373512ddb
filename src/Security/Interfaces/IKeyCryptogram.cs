/*
 * Read-only view of a key cryptogram: R, C, key identifier and check value.
 */
namespace Security.Interfaces
{
    public interface IKeyCryptogram
    {
        byte[] ParameterR { get; }

        byte[] ParameterC { get; }

        string KeyID { get; }

        byte[] KeyCheck { get; }
    }
}
