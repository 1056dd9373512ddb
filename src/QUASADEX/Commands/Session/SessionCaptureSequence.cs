/*
 * Serializable record of one session capture. It holds the session identifier, the captured items,
 * the capture time and an untyped NextCapture value, in slots 1 through 4.
 */
using QUASADEX;
using QUASADEX.Attributes;
using Common;
using System;
using QUASADEX.RuntimeTypes;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionCaptureSequenceTag)]
    public class SessionCaptureSequence
    {
        [SerializationSyntax(1)]
        public SessionIdentifier SessionIdentifier;

        [SerializationSyntax(2)]
        public SessionCaptureItem[] Items;

        [SerializationSyntax(3)]
        public DateTime CaptureTime;

        [SerializationSyntax(4)]
        public object NextCapture;
    }
}
