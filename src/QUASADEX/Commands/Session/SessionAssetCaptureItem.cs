/*
 * Capture item that pairs an object reference with an asset key. It is serialized under its own
 * tag, with the two fields in slots 1 and 2.
 */
using QUASADEX;
using QUASADEX.Attributes;
using QUASADEX.RuntimeTypes;
using Common;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionAssetCaptureItemTag)]
    public class SessionAssetCaptureItem : SessionCaptureItem
    {
        [SerializationSyntax(1)]
        public ObjectReference ObjectIdentifier;

        [SerializationSyntax(2)]
        public string AssetKey;
    }
}
