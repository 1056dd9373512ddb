/*
 * Capture item that pairs an object reference with an untyped construction command, in
 * serialization slots 1 and 2.
 */
using QUASADEX;
using QUASADEX.RuntimeTypes;
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionObjectCaptureItemTag)]
    public class SessionObjectCaptureItem : SessionCaptureItem
    {
        [SerializationSyntax(1)]
        public ObjectReference ObjectIdentifier;

        [SerializationSyntax(2)]
        public object ConstructionCommand;
    }
}
