/*
 * Creates a new anchor. The actor, storage, readers, an optional existing anchor and bind-to
 * anchors are collected through fluent With methods, and Execute then runs its steps in a fixed
 * order. It resolves storage, evaluates the bind-to anchors to bytes, and creates the owner
 * encryption, keeping its key context. Next it fixes the anchor bytes, either by writing freshly
 * generated AnchorData to the provider or by converting the given anchor. It then grants the owner
 * cryptogram plus one cryptogram per reader through key exchange, and finally attaches a signed
 * anchor-reference record to each bind-to target. The outcome is logged when the journal ends,
 * including on failure.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using QUASADEX.Anchors.Abstract;
using QUASADEX.ContentTypes.Catalog;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Operations;
using QUASADEX.Logging;
using QUASADEX.Operations;
using Common;
using Common.Xml;


namespace QUASADEX.Anchors.Operations
{
    #region class AnchorCreateOperation
    internal class AnchorCreateOperation : AnchorOperation, IAnchorCreateOperation
    {
        protected class Parameters
        {
            public Object Anchor;
            public Object Catalog;
            public IEnumerable<object> BindToAnchors;
        }

        /// <summary>
        /// Holds arguments exactly as given; the resolved values are cached in the private fields
        /// below.
        /// </summary>
        protected readonly Parameters P = new Parameters();

        private ICubeStorage _storage;
        private QUASADEX.Commands.Security.EncryptionCryptogram _ownercryptogram;
        private readonly List<IPrincipalHandle> _recipients;
        private IEncryptionKeyContext _keycontext;
        private List<byte[]> _bindtoanchors;
        private byte[] _anchor;

        /// <summary>
        /// Anchor bytes identifier, which may have been evaluated in the process.
        /// </summary>
        protected byte[] AnchorKey { get => EstablishAnchor(); }
        /// <summary>
        /// Resolving the provider goes through Storage, so it also resolves and caches storage.
        /// </summary>
        protected Cube.Interface.IProvider Provider { get => Storage.GetService<Cube.Interface.IProvider>(); }
        protected ICubeStorage Storage { get => ValidateStorage(); }

        public override bool UseDefaultIdentity { get => true; }

        public AnchorCreateOperation(IExecutionContext ec, OperationJournalWriter journal = null) :
            base(ec, journal)
        {
            _recipients = new List<IPrincipalHandle>();
        }

        #region IAnchorCreate

        public IAnchorCreateOperation WithActor(object argument)
        {
            SetActor(argument);
            return this;
        }

        public IAnchorCreateOperation WithStorage(object argument)
        {
            // A null argument keeps the earlier value, so a later call cannot clear it; the same
            // holds for WithAnchor.
            P.Catalog = ((argument ?? P.Catalog));
            return this;
        }

        public IAnchorCreateOperation WithReaders(IEnumerable<object> arguments)
        {
            // Readers are converted to principal handles at once, and repeated calls append to the
            // list rather than replace it.
            _recipients.AddRange(
                arguments.Select(e => SecurityConverter.ConvertToPrincipalHandle(EC, e))
                );

            return this;
        }

        public IAnchorCreateOperation WithAnchor(object argument)
        {
            P.Anchor = argument ?? P.Anchor;
            return this;
        }

        public IAnchorCreateOperation WithBindToAnchors(IEnumerable<object> arguments)
        {
            // Stored unevaluated and, unlike the other setters, replaced even by null;
            // ValidateBindTo evaluates it.
            P.BindToAnchors = arguments;
            return this;
        }

        public QUASADEX.Commands.Namespace.Anchor Execute()
        {
            bool verbose = ShowVerbose;

            // Created before the steps because each one writes to the journal or passes it to
            // sub-operations.
            CreateJournal();

            ILogMessageTemplate message = Log.CreateDebug().WithHeader("M2309-05: anchor create ...");

            QUASADEX.Commands.Namespace.Anchor result;

            try
            {
                ValidateStorage();
                ValidateBindTo();

                // Must precede EstablishAnchor, because generated AnchorData carries the owner
                // cryptogram's KeyCheck, and the key context it records is needed for the reader
                // encryptions.
                CreateOwnerCryptograms();

                // Called explicitly because WriteSecurityAttachments reads the _anchor field
                // directly, not through AnchorKey.
                EstablishAnchor();

                Journal.Write("Anchor", AnchorKey.To20String());

                WriteSecurityAttachments();
                WriteBindToAttachments();

                message = message.WithSeverity(LogSeverity.Report).WithHeader("M2309-05: anchor {0} created on {1}.", AnchorKey.To7String(), Storage.URI.Quote());
                result = new Commands.Namespace.Anchors.StaticAnchor(new SessionIdentifier(AnchorKey));
            }
            catch (Exception x)
            {
                // Forces verbose output when the journal ends; the exception is rethrown unchanged
                // after the finally block has logged the error message.
                verbose = true;
                message = message.WithSeverity(LogSeverity.Error).WithHeader("E2309-06: anchor creation error:\n{0}", x.ToSummaryString());
                throw;
            }
            finally
            {
                EndJournal(message, verbose);
            }

            return result;
        }
        #endregion

        /// <summary>
        /// Acquires target data storage using default when nothing else is requested.
        /// </summary>
        private ICubeStorage ValidateStorage()
        {
            // Resolved on first use and cached; the default storage locator is used when no
            // catalog was given, and an actor is required.
            _storage = _storage ?? StorageConverter.ConvertToCubeStorage(EC, P.Catalog ?? new Commands.Storage.DefaultStorageLocator(), ActorRequired);

            return _storage;
        }

        /// <summary>
        /// Reduce anchors for bind-to registrations.
        /// </summary>
        private void ValidateBindTo()
        {
            // Evaluated once; with no bind-to arguments the list is empty, so
            // WriteBindToAttachments does nothing.
            if (_bindtoanchors == null)
            {
                // Each argument is evaluated by its own AnchorEvaluateOperation, which shares this
                // journal and actor.
                _bindtoanchors = (
                    from e in (P.BindToAnchors ?? new object[0])
                        select EvaluateAnchor(e)
                    )
                    .ToList();
            }
        }

        private byte[] EvaluateAnchor(object argument)
        {
            Commands.Catalog.AnchorEvaluateCommand command = new Commands.Catalog.AnchorEvaluateCommand();
            command.Actor = Actor;
            command.Anchor = argument;

            byte[] anchor = (
                new AnchorEvaluateOperation(EC, Journal) { }
                .WithNode(command)
                .Execute()
                );

            return anchor;
        }

        private void CreateOwnerCryptograms()
        {
            _ownercryptogram = CreateNewEncryption();
        }

        /// <summary>
        /// Create cryptogramms as owner.
        /// </summary>
        private Commands.Security.EncryptionCryptogram CreateNewEncryption()
        {
            IEncryptionCreateOperation operation = EC.CreateOperation<IEncryptionCreateOperation>(Journal);
            Commands.Security.EncryptionResult result = operation.WithActor(ActorRequired).Execute();
            // Keeps the key context so each reader's encryption in WriteSecurityAttachments uses
            // the same key; First throws if the result holds no cryptograms.
            _keycontext = operation.KeyContext;
            return result.Cryptograms.First();
        }

        private DORLERIA.Interfaces.AnchorData PopulateAnchorData()
        {
            DORLERIA.Interfaces.AnchorData data;

            // Thirty-two cryptographically random bytes give each generated AnchorData its own
            // Unique value.
            byte[] buffer = new byte[32];
            RandomNumberGenerator.Create().GetBytes(buffer);

            data = new DORLERIA.Interfaces.AnchorData()
            {
                Unique = buffer,
                EncryptionKeyCheck = _ownercryptogram.KeyCheck,
            };

            // Journaled before it is serialized and stored.
            Journal.Write("AnchorData", data);

            return data;
        }

        /// <summary>
        /// Establish anchor when not given as an argument.
        /// Anchor is stashed away for accessing in a property for convenience during job.
        /// </summary>
        private byte[] EstablishAnchor()
        {
            // anchor init can be called many times, and contains do-once logic - internal field _anchor
            if (_anchor == null)
            {
                // With no anchor argument, fresh AnchorData is serialized and stored, and the key
                // returned by Put becomes the anchor.
                if (P.Anchor == null)
                {
                    using (Stream input = new DORLERIA.Serialization.AnchorDataSerializer().Save(PopulateAnchorData()))
                    {
                        _anchor = Provider.Put(input, null);

                        if (ShowVerbose) Log.Debug("{0}", "M2324-04: anchor " + _anchor.To7String() + " data was written to " + Provider.Location.Quote() + ".");
                    }
                }
                else
                {
                    // Only the first value of the conversion is used; an empty conversion leaves
                    // null and leads to the exception below.
                    _anchor = AnchorConverter.ConvertToAnchorBytes(EC, P.Anchor).FirstOrDefault();
                }

                // _anchor stays null after this throw, so a later call runs the whole branch
                // again, including another Put in the generated case.
                if (_anchor == null) throw new ArgumentException($"E2309-04: missing anchor specification.");
            }

            return _anchor;
        }

        /// <summary>
        /// Write security attachment originating from key exchange operations.
        /// Controls existence of an anchor as a security construct and provide
        /// authentication and content-level encryption.
        /// </summary>
        private void WriteSecurityAttachments()
        {
            // Grants the owner cryptogram on the new anchor without naming a recipient.
            EC.CreateOperation<IKeyExchangeOperation>(Journal)
                .WithAnchor(_anchor)
                .WithActor(ActorRequired)
                .WithCatalog(_storage)
                .WithCryptograms(new object[] { _ownercryptogram })
                .Grant();

            // For each reader, a new encryption under the owner's key context is limited to that
            // reader and then granted with the reader as recipient; two readers therefore give
            // three Grant calls in all.
            foreach (IPrincipalHandle reader in _recipients)
            {
                Commands.Security.EncryptionResult result;

                result = (
                    EC.CreateOperation<IEncryptionCreateOperation>(Journal)
                    .WithActor(ActorRequired)
                    .WithKeyContext(_keycontext)
                    .WithRecipients(new IPrincipalHandle[] { reader })
                    .WithRecipientsOnly()
                    .Execute()
                    );

                EC.CreateOperation<IKeyExchangeOperation>(Journal)
                    .WithAnchor(_anchor)
                    .WithActor(ActorRequired)
                    .WithCatalog(_storage)
                    .WithCryptograms(result.Cryptograms)
                    .WithRecipient(reader)
                    .Grant();
            }
        }

        /// <summary>
        /// Given anchor INDEX to path.
        /// </summary>
        private void WriteBindToAttachments()
        {
            // One parameters object is reused for every target; only Signature is replaced on each
            // pass.
            Cube.Interface.AttachmentParameters parameters = new Cube.Interface.AttachmentParameters()
            {
                ContentType = new QUASADEX.ContentTypes.Catalog.AnchorReferenceContentType().GetMimeType(),
                ContentKey = AnchorKey,
            };

            foreach (byte[] target in _bindtoanchors)
            {
                // The signature covers both the parameters and the target bytes, so it differs for
                // each target.
                parameters.Signature = ActorRequired.GetService<Cube.Interface.Security.IAttachmentSigner>().CalculateSignature(Cube.Interface.SignatureType.DefaultFixedAttachment, parameters, target);

                Cube.Interface.AttachmentResult result;

                // The record is attached to the target anchor, and its ContentKey points back to
                // the new anchor.
                result = Provider.Attach(target, parameters);

                Journal.Write("BindTo", target.To20String());
            }
        }
    }
    #endregion
}
