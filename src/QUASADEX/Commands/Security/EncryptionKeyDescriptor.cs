/*
 * Serialized cryptographic key description that tags three byte-array properties and a string key
 * ID with 1 to 4.
 */
namespace QUASADEX.Commands.Security;

using Attributes;

[SerializationSyntax(SyntaxIdentifier.CryptographicKey)]
public class EncryptionKeyDescriptor
    {
        [SerializationSyntax(1L)] public byte[] ParameterR { get; set;}
        [SerializationSyntax(2L)] public byte[] ParameterC { get; set;}
        [SerializationSyntax(3L)] public string KeyID { get; set;}
        [SerializationSyntax(4L)] public byte[] KeyCheck { get; set;}
    }
