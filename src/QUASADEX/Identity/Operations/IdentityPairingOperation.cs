using System;
using System.Linq;

using Common;
using Communication.Interfaces;

using QUASADEX.Commands.Catalog;
using QUASADEX.Commands.Catalog.Results;
using QUASADEX.Commands.Identity;
using QUASADEX.Commands.Identity.Parameters;
using QUASADEX.Commands.Identity.Results;
using QUASADEX.Commands.Publication;
using QUASADEX.Commands.Publication.Elements;
using QUASADEX.Commands.Security;
using QUASADEX.ContentTypes.Applications;
using QUASADEX.Extensions;
using QUASADEX.Identity.Abstract;
using QUASADEX.Interfaces;
using QUASADEX.Operations;

using Security;
using Security.Interfaces.KeyStores;

namespace QUASADEX.Identity.Operations
{
    /// <summary>
    /// IDENTITY PAIRING, the two steps of pairing a hosted identity with a service (OpenID):
    /// <para>session commitment (the host, for its hosted identity): a session key and a
    /// commitment key held in the hosted identity's key store are made, and a pairing session
    /// record (acceptor, service, device, inviter and the digest of the session key) is published
    /// in the catalog under the commitment; the token handed to the service is the session key
    /// followed by the commitment.</para>
    /// <para>session challenge (for the service, with the session key, the commitment and the
    /// service's challenge from the token): the record is found again, the session key checked
    /// against it, and a handshake authentication of the acceptor answers the challenge with the
    /// commitment key.</para>
    /// </summary>
    internal class IdentityPairingOperation : IdentityOperation
    {
        private const string AcceptorAttribute = "acceptor";
        private const string ServiceAttribute = "service";
        private const string DeviceAttribute = "device";
        private const string InviterAttribute = "inviter";
        private const string SessionAttribute = "session";

        /// <summary>
        /// The session key's length; the token's commitment follows it.
        /// </summary>
        private const int SessionKeyBytes = 32;

        private IdentityPairingCommand _node;

        public override bool UseDefaultIdentity => true;

        public IdentityPairingOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
        {
        }

        public IdentityPairingOperation WithNode(IdentityPairingCommand node)
        {
            _node = node;
            SetActor(node.Actor);
            SetCatalog(node.Catalog);
            return this;
        }

        public object Execute()
        {
            var verbose = ShowVerbose;
            var l = Log.CreateDebug().WithHeader("M4665-20: identity pairing " + _node.Action + " ...");
            object result;

            CreateJournal();
            try
            {
                switch (_node.Action)
                {
                    case IdentityPairingActionCode.sessioncommitment:
                        result = CreateSessionCommitment();
                        break;
                    case IdentityPairingActionCode.sessionchallenge:
                        result = AnswerSessionChallenge();
                        break;
                    default:
                        throw new ArgumentException("E4665-21: identity pairing action [" + _node.Action + "] was not accepted.");
                }
                l = l.WithHeader("M4665-20: identity pairing {0} completed.", _node.Action);
            }
            catch (Exception x)
            {
                verbose = true;
                l = l.WithSeverity(LogSeverity.Error).WithHeader("E4665-22: identity pairing {0} failed:\n{1}", _node.Action, x.ToSummaryString()).WithExceptionData(x);
                throw;
            }
            finally
            {
                EndJournal(l, verbose);
            }
            return result;
        }

        private IdentityPairingSessionResult CreateSessionCommitment()
        {
            var acceptor = SecurityConverter.ConvertToPrincipalHandle(EC, _node.Acceptor)
                ?? throw new ArgumentException("E4665-23: identity pairing requires an acceptor.");
            var sessionkey = new byte[SessionKeyBytes];
            using (var random = System.Security.Cryptography.RandomNumberGenerator.Create()) random.GetBytes(sessionkey);
            var commitmentkey = acceptor.GetService<IKeyStoreSecret>().CreateStatic("pairing:" + sessionkey.ToBase32());
            var commitment = commitmentkey.RawData;

            Journal.Write("Acceptor", acceptor);
            Journal.Write("Commitment", commitment.To7String());

            var create = new PublicationCreateCommand();
            create.Items.Add(QualifierFactory.CreatePairingSessionKey(commitment));
            create.Items.Add(new PublicationAttributeElement(QualifierFactory.CreatePairingAttributeKey(AcceptorAttribute), acceptor.QualifiedName));
            create.Items.Add(new PublicationAttributeElement(QualifierFactory.CreatePairingAttributeKey(SessionAttribute), sessionkey.ToSHA256().ToBase32()));
            if (_node.ServiceName != null) create.Items.Add(new PublicationAttributeElement(QualifierFactory.CreatePairingAttributeKey(ServiceAttribute), _node.ServiceName));
            if (_node.DeviceCID != null) create.Items.Add(new PublicationAttributeElement(QualifierFactory.CreatePairingAttributeKey(DeviceAttribute), _node.DeviceCID));
            if (_node.Inviter != null) create.Items.Add(new PublicationAttributeElement(QualifierFactory.CreatePairingAttributeKey(InviterAttribute), ExpressionConverter.ConvertToString(EC, _node.Inviter)));
            Target.ExecuteExtract(out IReadOnlyPublicationRecord record, create);

            Target.ExecuteExtract(out CatalogPublishResult published, new CatalogPublishCommand
            {
                Signer = ActorRequired,
                Destination = Catalog,
                Source = record
            });

            return new IdentityPairingSessionResult
            {
                Token = sessionkey.Concat(commitment).ToArray().ToBase32(),
                SessionKey = sessionkey,
                Catalog = published.StorageLocator
            };
        }

        private IdentityPairingHandshakeResult AnswerSessionChallenge()
        {
            var sessionkey = _node.SessionKey as byte[] ?? throw new ArgumentException("E4665-24: identity pairing challenge requires the session key.");
            var data = _node.AuthenticationData as object[];
            if (data == null || data.Length != 2 || !(data[0] is byte[] commitment))
            {
                throw new ArgumentException("E4665-25: identity pairing challenge requires the commitment and the challenge.");
            }

            var session = FindSession(commitment);
            if (!String.Equals(session.GetAttribute(QualifierFactory.CreatePairingAttributeKey(SessionAttribute)) as string, sessionkey.ToSHA256().ToBase32()))
            {
                throw new ArgumentException("E4665-26: identity pairing session key does not match the commitment.");
            }

            var service = _node.ServiceIdentity == null ? null : SecurityConverter.ConvertToPrincipalHandle(EC, _node.ServiceIdentity);
            var sad = new SessionAuthenticationData
            {
                UPN = (string)session.GetAttribute(QualifierFactory.CreatePairingAttributeKey(AcceptorAttribute)),
                ServiceName = session.GetAttribute(QualifierFactory.CreatePairingAttributeKey(ServiceAttribute), true) as string,
                DeviceCID = session.GetAttribute(QualifierFactory.CreatePairingAttributeKey(DeviceAttribute), true) as string,
                Delegate = service?.Name.Split('@').Last()
            };
            Journal.Write("Acceptor", sad.UPN);

            Target.ExecuteExtract(out QUASADEX.Interfaces.IAuthenticationManager manager, new AuthenticationManagerAcquireCommand());
            var handle = (IAuthenticationHandle)manager.Open(sad, Target, ActorRequired);
            var response = handle.Validate(data);

            return new IdentityPairingHandshakeResult
            {
                AuthenticationData = response,
                AuthenticationHandle = handle,
                AuthenticatedIdentity = handle.AuthenticatedIdentity,
                ServiceIdentity = service,
                LocalIdentity = handle.LocalIdentity
            };
        }

        /// <summary>
        /// The pairing session record published under the commitment.
        /// </summary>
        private PublicationDescriptor FindSession(byte[] commitment)
        {
            var search = new CatalogSearchCommand
            {
                Method = new CatalogSearchProviderMethod(),
                Argument = QualifierFactory.CreatePairingSessionKey(commitment),
                ContentType = new EncodedPublicationContentType(),
                MaximumCount = 1,
                Actor = ActorRequired
            };
            search.Sources.Add(Catalog);
            Target.ExecuteExtract(out CatalogResultCollection found, search);

            return found.Items.OfType<CatalogResultItem>().FirstOrDefault()?.Descriptor
                ?? throw new ArgumentException("E4665-27: identity pairing session " + commitment.To7String() + " was not found.");
        }
    }
}
