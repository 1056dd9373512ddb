/*
 * Defines the adapter-level message family on top of CubeNetworkMessage: requests also carry an
 * AuthorizationTicket, responses carry a ReplyTo, and indications add nothing. Each reply
 * constructor points the reply back at the request's Sender and copies the request's Sequence into
 * ReplyTo, so a sender can pair each answer with what it sent. The broadcast requests, promote and
 * acquire, have copy constructors that keep the original Sender, Sequence, Metric and Hop and set
 * Recipient to Address.Broadcast. The result is a broadcast copy that still carries the first
 * sender's identity.
 */
using Cube.Attributes;
using Cube.Converters;
using Cube.Interface.Network;
using Cube.Interface.Promotion;
using System.IO;

namespace Cube.Interface.Messages
{
    public abstract class AdapterMessage : CubeNetworkMessage, IMessage, IAnnotationContainer, IMessageToAcknowledgeConditionally
    {
        public override string ToString() => MessageTraceFormatter.ToDebugString(this);

        [DeferredElement]
        public byte[] Content { get; set; }

        public bool WantAck { get; set; }
    }

    public abstract class AdapterRequest : AdapterMessage, IMessageRequest
    {
        public AuthorizationTicket Ticket { get; set; }
    }

    public abstract class AdapterResponse : AdapterMessage, IMessageResponse, IConsecutiveMessage
    {
        /// <summary>
        /// Holds the Sequence of the request being answered; every reply constructor in this file
        /// sets it from that request's Sequence.
        /// </summary>
        public long ReplyTo { get; set; }
    }

    public abstract class AdapterIndication : AdapterMessage
    {
    }

    public class AdapterErrorMessage : AdapterResponse
    {
        public AdapterErrorMessage()
        {
        }

        /// <summary>
        /// The error reply is sent from the adapter's own logical address rather than from
        /// request.Recipient, so it always names a concrete sender even when the request went to
        /// broadcast.
        /// </summary>
        public AdapterErrorMessage(IAdapter adapter, IMessage request)
        {
            Sender = adapter.LogicalAddress;
            Recipient = request.Sender;
            ReplyTo = request.Sequence;
        }
    }

    public class PromoteRequest : AdapterRequest, IMessageForBroadcast
    {
        public PromoteRequest()
        {
        }

        /// <summary>
        /// The base constructor has already drawn a fresh Sequence; assigning request.Sequence here
        /// replaces it, so replies to the copy still match the first sender's request. Surrogate is
        /// not copied and stays null, and the two arrays are shared with the original, not
        /// duplicated.
        /// </summary>
        public PromoteRequest(PromoteRequest request)
        {
            Sender = request.Sender;
            Sequence = request.Sequence;
            Recipient = Address.Broadcast;
            Services = request.Services;
            AdapterAddressList = request.AdapterAddressList;
            Metric = request.Metric;
            Hop = request.Hop;
        }

        public Address Surrogate { get; set; }
        public object[] Services { get; set; }
        public Address[] AdapterAddressList { get; set; }
    }

    public class PromoteResponse : AdapterResponse
    {
        public PromoteResponse()
        {
        }

        /// <summary>
        /// The reply's Sender is the answering adapter's logical address, and Disposition and
        /// Services are left for the caller to fill.
        /// </summary>
        public PromoteResponse(IAdapter sender, PromoteRequest request)
        {
            Sender = sender.LogicalAddress;
            Recipient = request.Sender;
            ReplyTo = request.Sequence;
        }

        public PromoteDisposition Disposition { get; set; }
        public PromotionServiceDescriptor[] Services { get; set; }
    }

    public class AcquireRequest : AdapterRequest, IMessageForBroadcast
    {
        public AcquireRequest()
        {
        }

        /// <summary>
        /// Only Substance and the broadcast recipient are set here; Sender stays null until the
        /// caller assigns it.
        /// </summary>
        public AcquireRequest(Address s)
        {
            Substance = s;
            Recipient = Address.Broadcast;
        }

        /// <summary>
        /// With aal null the original AdapterAddressList is kept; with a new array it replaces the
        /// list while every other field is copied. As in PromoteRequest, Sequence is overwritten
        /// with the original's.
        /// </summary>
        public AcquireRequest(AcquireRequest request, Address[] aal = null)
        {
            Sender = request.Sender;
            Sequence = request.Sequence;
            Substance = request.Substance;
            Recipient = Address.Broadcast;
            ServiceTypeIdentifiers = request.ServiceTypeIdentifiers;
            AdapterAddressList = aal ?? request.AdapterAddressList;
            Metric = request.Metric;
            Hop = request.Hop;
        }

        public Address Substance;
        public string[] ServiceTypeIdentifiers;
        public Address[] AdapterAddressList { get; set; }
    }

    public class AcquireResponse : AdapterResponse
    {
        public AcquireResponse()
        {
        }

        public AcquireResponse(Address sender, AcquireRequest r)
        {
            Sender = sender;
            Recipient = r.Sender;
            ReplyTo = r.Sequence;
        }

        public ServiceAcquisitionDisposition Status { get; set; }
        public object[] Services { get; set; }
    }

    public class ApplicationRequest : AdapterRequest, IMessageWithSession
    {
        public ApplicationRequest()
        {
        }

        /// <summary>
        /// Builds a request inside an existing session, taking the sender from the node's address
        /// and sending content as the payload.
        /// </summary>
        public ApplicationRequest(INode sender, Address recipient, long sid, byte[] content)
        {
            Sender = sender.Address;
            Recipient = recipient;
            SessionID = sid;
            Content = content;
        }

        /// <summary>
        /// Builds a request that names a service instead of a session: SessionID is 0 and Content
        /// stays null.
        /// </summary>
        public ApplicationRequest(INode sender, Address recipient, string sid)
        {
            Sender = sender.Address;
            Recipient = recipient;
            ServiceIdentifier = sid;
            SessionID = 0;
        }

        public long SessionID { get; set; }
        public long RequestID { get; set; }
        public byte[] Specifier { get; set; }
        public string ServiceIdentifier { get; set; }
    }

    public class ApplicationResponse : AdapterResponse, IMessageWithSession
    {
        public ApplicationResponse()
        {
        }

        public ApplicationResponse(INode sender, Address recipient, long sid, byte[] content)
        {
            Sender = sender.Address;
            Recipient = recipient;
            SessionID = sid;
            Content = content;
        }

        /// <summary>
        /// The endpoints are swapped (request.Recipient becomes Sender), so the reply comes from
        /// whatever address the request was aimed at. SessionID and RequestID are carried over so
        /// the reply lands in the same session and request.
        /// </summary>
        public ApplicationResponse(ApplicationRequest request, ApplicationResponseDisposition disposition, byte[] content)
        {
            SessionID = request.SessionID;
            RequestID = request.RequestID;
            Sender = request.Recipient;
            Recipient = request.Sender;
            ReplyTo = request.Sequence;
            Disposition = disposition;
            Content = content;
        }

        public long SessionID { get; set; }
        public long RequestID { get; set; }
        public bool More { get; set; }
        public ApplicationResponseDisposition Disposition { get; set; }
        public byte[] Specifier { get; set; }
        public long ResultCode { get; set; }
    }

    public class ApplicationIndication : AdapterIndication, IMessageWithSession
    {
        private ApplicationIndication()
        {
        }

        /// <summary>
        /// An indication carries no ReplyTo; only the session id ties it to earlier traffic.
        /// </summary>
        public ApplicationIndication(Address sender, Address recipient, long sessionid)
        {
            Sender = sender;
            Recipient = recipient;
            SessionID = sessionid;
        }

        public ApplicationIndicationCode IndicationCode;
        public long SessionID { get; set; }
    }

    /// <summary>
    /// The echo messages carry their payload as a Stream in SContent rather than in the byte-array
    /// Content.
    /// </summary>
    public class EchoRequestMessage : AdapterRequest
    {
        [DeferredElement]
        public Stream SContent { get; set; }
    }

    public class EchoResponseMessage : AdapterResponse
    {
        [DeferredElement]
        public Stream SContent { get; set; }
    }
}
