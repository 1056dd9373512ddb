/*
 * Key handle whose underlying secret is exposed as a Key object.
 */
namespace Security.Interfaces
{
    public interface IEncryptionKeySecret: IKeyHandle
    {
        Key Secret { get; }
    }
}
