/*
 * Serialized key exchange container with an item array at tag 1 and an acquisition point string at
 * tag 2.
 */
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Security;

[SerializationSyntax(SyntaxIdentifier.KeyExchange)]
public class KeyExchangeContainer
    {
        [SerializationSyntax(1L)] public object[] Items;
        [SerializationSyntax(2L)] public string AcquisitionPoint;
    }
