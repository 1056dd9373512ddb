/*
 * Key handle that exports its secret as a cryptogram for a recipient key and imports one back.
 */
namespace Security.Interfaces
{
    public interface IEncryptionKeyHandle: IEncryptionKeySecret
    {
        byte[] ExportCryptogram( Key recipient );
        Key ImportCryptogram( byte[] data );
    }
}
