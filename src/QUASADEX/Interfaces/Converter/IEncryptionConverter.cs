using QUASADEX.Commands.Security;

namespace QUASADEX.Interfaces.Converter
{
    /// <summary>
    /// Factory contract for turning a cryptogram argument into an encryption result.
    /// </summary>
    [Common.ObjectFactoryAttribute]
    public interface IEncryptionConverter
    {
        EncryptionResult ConvertToEncryptionResult(IExecutionContext ec, object argument);
    }
}
