/*
 * Serialized record for one recipient's encrypted content; the numeric tags 1 to 6 identify its
 * fields within the EncryptedContent syntax.
 */
namespace QUASADEX.Commands.Security;

using Attributes;
using QUASADEX;

[SerializationSyntax(SyntaxIdentifier.EncryptedContent)]
public class EncryptionCryptogram
    {
        [SerializationSyntax(1L)] public object Recipient;
        [SerializationSyntax(2L)] public object ContentType;
        [SerializationSyntax(3L)] public object Data;
        [SerializationSyntax(4L)] public byte[] KeyCheck;
        [SerializationSyntax(5L)] public byte[] PublicKey;
        [SerializationSyntax(6L)] public object PurposeIdentifier;
    }
