/*
 * Serialized encryption result holding one cryptogram per entry plus the encrypted content. The
 * tags, not the declaration order, number the fields, so Cryptograms is 1 and EncryptedContent is
 * 2.
 */
namespace QUASADEX.Commands.Security;

using System.Collections.Generic;
using Attributes;
using Interfaces;

[SerializationSyntax(SyntaxIdentifier.EncryptedResult)]
[HtmlConverter("EncryptionResultToHtmlConverter")]
public class EncryptionResult : ISerializableContent
    {
        [SerializationSyntax(2L)] public ContentSpecifier EncryptedContent;
        [SerializationSyntax(1L)] public List<EncryptionCryptogram> Cryptograms = new List<EncryptionCryptogram>();
    }
