/*
 * Writable counterpart of IKeyCryptogram, so each cryptogram field can be filled in.
 */
namespace Security.Interfaces
{
    public interface IKeyCryptogramTemplate
    {
        byte[] ParameterR { get; set; }

        byte[] ParameterC { get; set; }

        string KeyID { get; set; }

        byte[] KeyCheck { get; set; }
    }
}
