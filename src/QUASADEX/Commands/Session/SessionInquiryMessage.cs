/*
 * Command message that lists the session identifiers to inquire about, serialized in slot 16. The
 * list starts empty rather than null.
 */
using QUASADEX;
using System.Collections.Generic;
using Common;
using QUASADEX.Attributes;

namespace QUASADEX.Commands.Session
{
    [SerializationSyntax(SyntaxIdentifier.SessionInquiryMessageTag)]
    public class SessionInquiryMessage : CommandMessage
    {
        [SerializationSyntax(16)]
        public List<SessionIdentifier> TargetIdentifiers = new List<SessionIdentifier>();
    }
}
