/*
 * Defines the provider-side request and response messages for attach, authenticate, detach and
 * export. Each request hands its node and address to ProviderRequest or ProviderKeyRequest, and
 * each response hands its request to ProviderResponse. The subclasses only store their own
 * payload, such as attachment parameters, a result, or authentication bytes. The parameterless
 * constructors are private or public but set nothing.
 */
using Cube.Interface.Network;
using System;

namespace Cube.Interface.Messages
{
    public class AttachRequest : ProviderKeyRequest
    {
        private AttachRequest()
        {
        }

        public AttachRequest(INode s, Address r, byte[] key, AttachmentParameters apar) : base(s, r, key)
        {
            Parameters = apar;
        }

        public AttachmentParameters Parameters { get; private set; }
    }

    public class AttachResponse : ProviderResponse
    {
        private AttachResponse()
        {
        }

        public AttachResponse(AttachRequest request, AttachmentResult result) : base(request)
        {
            Result = result;
        }

        public AttachmentResult Result { get; private set; }
    }

    public class AuthenticateRequest : ProviderRequest, IMessageWithSession, IAuthenticateMessage
    {
        public AuthenticateRequest()
        {
        }

        /// <summary>
        /// Content throws ArgumentNullException when m is null or is not a byte array. A positive
        /// iseq is used as SessionID; otherwise the Sequence this message already holds becomes the
        /// session id. Either way the value is written back to iseq. For example, iseq 0 leaves the
        /// caller holding the new Sequence, so the next request with that iseq reuses the same
        /// session.
        /// </summary>
        public AuthenticateRequest(INode node, Address address, object m, ref long iseq) : base(node, address)
        {
            Content = m as byte[] ?? throw new ArgumentNullException();
            SessionID = iseq = iseq > 0 ? iseq : Sequence;
        }

        public byte[] Content { get; private set; }
        public long SessionID { get; private set; }
    }

    public class AuthenticateResponse : ProviderResponse, IAuthenticateMessage
    {
        public AuthenticateResponse()
        {
        }

        public AuthenticateResponse(AuthenticateRequest request, object m) : base(request)
        {
            // A null m gives null Content, but a non-null m that is not a byte array throws
            // ArgumentNullException.
            Content = m == null ? null : m as byte[] ?? throw new ArgumentNullException();
        }

        public byte[] Content { get; private set; }
    }

    public class DetachRequest : ProviderKeyRequest
    {
        private DetachRequest()
        {
        }

        public DetachRequest(INode s, Address r, byte[] key, AttachmentRadical radical) : base(s, r, key)
        {
            Radical = radical;
        }

        public AttachmentRadical Radical { get; set; }
    }

    public class DetachResponse : ProviderResponse
    {
        private DetachResponse()
        {
        }

        public DetachResponse(DetachRequest request, AttachmentResult result) : base(request)
        {
            Result = result;
        }

        public AttachmentResult Result;
    }

    public class ExportRequest : ProviderKeyRequest
    {
        private ExportRequest()
        {
        }

        /// <summary>
        /// NotBefore is stored as given, with no check against the current time.
        /// </summary>
        public ExportRequest(INode sender, Address recipient, byte[] key, DateTime notbefore) : base(sender, recipient, key)
        {
            NotBefore = notbefore;
        }

        public DateTime NotBefore { get; private set; }
    }
}
