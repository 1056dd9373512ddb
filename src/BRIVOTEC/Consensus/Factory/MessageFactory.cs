/*
 * Builds outgoing consensus messages from local state and, for replies, from the request being
 * answered. Replies swap the request's sender and recipient and copy its Timestamp into
 * RequestTimestamp, which ties each answer to its request. CreateCongregate also chooses the
 * recipient by walking the cycle from this node in the given direction until an available
 * candidate turns up.
 */
using System;
using System.Linq;
using BRIVOTEC.Consensus.Abstract;
using BRIVOTEC.Consensus.Data;
using BRIVOTEC.Consensus.Exceptions;
using BRIVOTEC.Consensus.Messages;
using BRIVOTEC.Network;
using BRIVOTEC.Network.Physical;
using BRIVOTEC.Network.Physical.Serialization;
using BRIVOTEC.Security;
using DRATAVEL.Data;

namespace BRIVOTEC.Consensus.Factory
{
    internal class MessageFactory
    {
        #region Public methods         
        public static CongregateMessage CreateCongregate(IDistributedState ds, CongregationDirection direction, ICycle cycle)
        {
            var sender = ds.Node.Address;
            // Left walks backward with -1; any other direction walks forward with +1.
            var step = (direction == CongregationDirection.Left) ? -1 : 1;

            var start = step;
            Candidate candidate;

            // Example: on ring A, B, C, D, sender B walking right tries C, D and A, then B itself
            // at offset 4, so the loop ends after one full turn. A sender outside the cycle makes
            // GetCandidate throw AddressNotInCycleException.
            while (true)
            {
                candidate = cycle.GetCandidate(sender, start);

                // Availability is tested before the self check. When every other node is
                // unavailable but the sender passes CheckAvailable, the message goes to the sender
                // itself.
                if (ds.CheckAvailable(candidate.Address))
                    break;

                // Reaching the sender here means every other candidate, and the sender too, failed
                // the availability check.
                if (candidate.Address == sender)
                    throw new InsufficientCandidatesException("E3949-03: cycle exhausted.");

                start += step;
            }

            // Reports.Summary builds a new array on each call; tokens, routing and waiters are
            // taken from the distributed state as they are.
            var m = new CongregateMessage()
            {
                Key = ds.Key,
                Direction = direction,
                Recipient = candidate.Address,
                Sender = sender,
                Reports = ds.Reports.Summary,
                Tokens = ds.Tokens,
                Routing = ds.Routing,
                Waiters = ds.Waiters
            };

            return m;
        }

        public static Message CreateQuery(INetworkNode sender, ConsensusKey key, NetworkAddress recipient)
        {
            return new QueryMessage
            {
                Key = key,
                Sender = sender.Address,
                Recipient = recipient
            };
        }

        public static QueryMessage CreateQueryResponse(QueryMessage request, System.Collections.Generic.IEnumerable<AttachResult> attachments)
        {
            var message = new QueryMessage();
            // A fresh timestamp for the reply; the request's own timestamp goes into
            // RequestTimestamp.
            message.Timestamp = TimestampFactory.GetNextTimestamp();
            message.RequestTimestamp = request.Timestamp;
            message.Sender = request.Recipient;
            message.Recipient = request.Sender;
            message.Key = request.Key;
            // A null or empty sequence leaves Attachments null rather than an empty list. A
            // non-empty sequence is enumerated twice, once by Any and once by ToList.
            message.Attachments = (attachments?.Any() == true) ? attachments.ToList() : null;

            return message;
        }

        public static InsertRequest CreateInsertRequest(INetworkNode sender, ConsensusKey key, NetworkAddress recipient = null, params AttachParameters[] attachments)
        {
            // Routing is set only when the sender is an IConsensusNode and otherwise stays null. A
            // call without attachments passes an empty params array, and a null recipient is kept
            // as given.
            var message = new InsertRequest
            {
                Key = key,
                Sender = sender.Address,
                Routing = (sender as IConsensusNode)?.Routing,
                Recipient = recipient,
                Attachments = attachments
            };

            return message;
        }

        public static MasterMessage CreateMaster(IDistributedState ds, NetworkAddress address, MasterList masterlist, MasterDisposition disposition)
        {
            // LastModified falls back to default(DateTime) when this node has no token of its own.
            // Routing holds one route per master list member, in Members order.
            var message = new MasterMessage()
            {
                Sender = ds.Node.Address,
                Recipient = address,
                Key = ds.Key,
                List = masterlist,
                Disposition = disposition,
                LastModified = ds.GetOwnToken()?.LastModified ?? default(DateTime),
                Routing = masterlist.Members.Select(m => ds.Node.RT.GetRoute(m)).ToArray()
            };

            return message;
        }

        public static Message CreateFailureReport(INetworkNode sender, Message request, FailureReasonCode code, string reasontext = null)
        {
            // Addressed back to the request's sender; Report(FailureMessage) later makes this
            // sender the subject and the recipient the issuer.
            var report = new FailureMessage()
            {
                Sender = sender.Address,
                Recipient = request.Sender,
                RequestTimestamp = request.Timestamp,
                ReasonCode = code,
                ReasonText = reasontext
            };

            return report;
        }

        public static Message CreateCertificateMessage(INetworkNode sender, NetworkAddress recipient, System.Collections.Generic.IEnumerable<Security.Data.CubeNetCertificate> certificates)
        {
            // A null certificate sequence stays null rather than becoming an empty array.
            var report = new CertificateMessage()
            {
                Sender = sender.Address,
                Recipient = recipient,
                Certificates = (certificates != null) ? certificates.ToArray() : null
            };

            return report;
        }

        public static RelayMessage CreateResponse(RelayMessage input)
        {
            // Carries no stream; only the swapped addresses and the link to the request are set.
            var response = new RelayMessage((RelayStream)null);

            response.Sender = input.Recipient;
            response.Recipient = input.Sender;
            response.RequestTimestamp = input.Timestamp;

            return response;
        }
        #endregion
    }
}
