using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace QUASADEX.Anchors
{
    using QUASADEX.Commands.Security;
    using QUASADEX.Diagnostics;
    using QUASADEX.Extensions;
    using QUASADEX.Interfaces;
    using QUASADEX.Serialization;
    using Common;
    using DORLERIA.Interfaces;
    using Cube.Interface;
    using Cube.Interface.Security;
    using DORLERIA.Serialization;
    using QUASADEX.ContentTypes.Security;
    using QUASADEX.Security;

    /// <summary>
    /// Creates an anchor record and attaches per-principal key cryptograms to it. The storage,
    /// grantor and provider are taken from the storage.
    /// </summary>
    internal class AnchorSecurityApplicator
    {
        private readonly Lazy<CRSerializer> _serializer;
        private readonly Lazy<IPrincipalHandle> _grantor;
        private readonly Lazy<IProvider> _provider;

        protected byte[] Anchor { get; private set; }
        protected IEncryptionKeyContext Context { get; private set; }
        
        protected IPrincipalHandle Grantor
        {
            get { return _grantor.Value; }
        }
        
        protected IProvider Provider
        {
            get { return _provider.Value; }
        }

        protected RetentionParameters Retention
        {
            get { return new RetentionParameters() { PolicyClass = RetentionPolicyClass.Security }; }
        }

        protected CRSerializer Serializer
        {
            get { return _serializer.Value; }
        }
 
        protected ICubeStorage Storage { get; private set; }

        // --------------------------
        // CONSTRUCTORS
        // --------------------------
    
        private AnchorSecurityApplicator()
        {
            // Built on first use; the type set is read only when serialization is first needed.
            _serializer = new Lazy<CRSerializer>(() => new CRSerializer(new KeyExchangeTypeSet().GetTypes()));
            // Storage is assigned in every public constructor, so it is set before this is first
            // evaluated.
            _provider = new Lazy<IProvider>(() => Storage.GetService<IProvider>());
            // The grantor is checked on first use, not at construction, so a non-principal actor
            // fails only when Grant needs it.
            _grantor = new Lazy<IPrincipalHandle>(ValidateGrantor);
        }

        public AnchorSecurityApplicator(ICubeStorage storage) : this()
        {
            // Storage is required; a null storage throws here.
            Storage = storage ?? throw new ArgumentNullException();
        }

        public AnchorSecurityApplicator(ICubeStorage storage, byte[] anchor, IEncryptionKeyContext context = null) : this(storage)
        {
            Anchor = anchor ?? throw new ArgumentNullException();
            // The context may be null. Grant then refuses to work until CreateAnchor has set it.
            Context = context;
        }

        public override string ToString()
        {
            return GetType().Name;
        }

        // ---------------------------
        // VARIABLES
        // ---------------------------

        protected virtual bool Verbose
        {
            get { return typeof(AnchorSecurityHandleVerboseTraceFlag).IsTraceEnabled(); }
        }

	    [Conditional("DEBUG")]
	    protected void Trace(string message)
	    {
            if (Verbose)
				Log.Create(LogSeverity.Trace).WithHeader("[{0,-30}] {1}", this, message).Submit();
	    }

        // ---------------------------
        // INTERNALS
        // ---------------------------

        private IPrincipalHandle ValidateGrantor()
        {
            if (Storage.Actor is IPrincipalHandle actor)
                return actor;

            else
                throw new ArgumentException("E3595-03: storage actor principal required.");
        }

        // ---------------------------
        // OPERATIONS
        // ---------------------------

        /// <summary>
        /// Creates the anchor and distributes initial key to storage.
        /// </summary>
        /// <param name="actor"></param>
        public byte[] CreateAnchor(IPrincipalHandle actor)
        {
            // Create a baseline encryption context for our initial grantee. We create a backup context so that we can only operate
            // on the context for digest result. We will need to derive copies of this key next as we are creating a secure anchor
            // which has more secure items than the baseline owner.

            var context = new EncryptionKeyContext(actor);

            // Key material must exist before KeyCheck is read into the anchor data.
            context.Create();

            // Create a simple empty anchor data and persist that, removing the usual root content these anchors typically
            // acquire. This is done here rather than creating a bunch of plumbing that avoids 2xRT within workspace context
            // which are used based on the QUASADEX anchor, versus the provider anchor.
            
            var data = new AnchorData() 
            { 
                Unique = SessionIdentifier.CreateRandom().Data, 
                EncryptionKeyCheck = context.KeyCheck 
            };
            
            // Put the new anchor record into provider storage. This is the baseline anchor for this workspace.

            using (var stream = new AnchorDataSerializer().Save(data))
                Anchor = Provider.Put(stream, new PutParameters() { Retention = Retention });

            // Context is stored only after the Put has succeeded, so a failed Put leaves Grant
            // unusable.
            Context = context;

            Trace("M3594-10: anchor " + Anchor.To7String() + " created.");

            return Anchor;
        }

        public AttachmentResult Grant(IPrincipalHandle subject)
        {
            // Grant needs a key context, set either through the constructor or by CreateAnchor.
            if (Context == null)
                throw new InvalidOperationException("E2842-10: anchor security anchor was not set.");

	        // Generate a new cryptogram for the specified individual

            var cryptogram = Context.Duplicate(subject, CryptogramContentType);

            // Serialize the cryptogram to a stream and upload it into provider storage where it can
            // be used by the individual it was replicated for.

            var cryptogramareaMemoryStream = SerializeCryptogram(subject, cryptogram);

            // When establishing a content key, we do not necessarily want to associate a read
            // privilege for that content key. We basically want to establish this privilege for
            // all readers. On the other hand we do want to restrict the write privilege to selected
            // readers only. The scheme works as follows:

            // Keystore.Read privilege: Establishes key for anchor from the read owner.
            // Keystore.Write privilege: Establishes signing key for anchor from the write owner.

            var areakey = Provider.Put(cryptogramareaMemoryStream, Retention);
            // The grantor's attachment has no reader list; every other subject is listed as the
            // only reader.
            var areacontainerreaders = subject == Grantor ? null : new AccessControl() { Readers = new [] { subject.QualifiedName } };

            // Indexed by the subject's KeyID, which is also written into the cryptogram as its
            // recipient.
            var parameters = new AttachmentParameters()
            {
                Retention = Retention,
                ContentType = ((ContentType)cryptogram.ContentType).GetMimeType(),
                ContentKey = areakey,
                Access = areacontainerreaders,
                Index = subject.KeyID
            };

            // Postcondition: Add a tag to the anchor attachment that can only be calculated by the owner.
            // This is a signature type that uses the grantor private key and standard manifest, anchor and tag.
            
            parameters.Signature = Grantor.GetService<IAttachmentSigner>().CalculateSignature(SignatureType.DefaultFixedAttachment, parameters, Anchor);

            // Perform the attachment directly, there is no point in performing an anchor evaluate to determine if this is the way to proceed.
            // The attachment will always complete the Dc anchor directly.

            var result = Provider.Attach(Anchor, parameters);

            Trace("M3594-11: attach (" + Anchor.To7String() + ", " + areakey.To7String() + ", " + subject.Name + ")");

            return result;
        }

        public void Discard(IEnumerable<AttachmentIdentifier> tobedeleted)
        {
            foreach (var key in tobedeleted)
            {
                // Delete the area key for this individual

                var result = Provider.Detach(key);

                // Only detachments the provider reports as Deleted are traced; other dispositions
                // are ignored.
                if (result.Disposition == AttachmentDisposition.Delete)
					Trace("M3594-11: detach (" + Anchor.To7String() + ", " + key.ContentKey.To7String() + ")");
			}
        }

        // ------------------------
        // INTERNALS
        // ------------------------

        private MemoryStream SerializeCryptogram(IPrincipalHandle recipient, EncryptionCryptogram cryptogram)
        {
            // The recipient is set on the cryptogram itself before serialization, so the change is
            // written into the stream.
            cryptogram.Recipient = recipient.KeyID;
            
            var container = new KeyExchangeContainer() { Items = new [] { cryptogram } };
            var stream = new MemoryStream();

            Serializer.SerializeToStream(container, stream);

            // Rewound so the provider reads the stream from the start.
            stream.Position = 0L;

            return stream;
        }

		/// <summary>
		/// One shared content type for all cryptograms. Its MIME type becomes the attachment
		/// content type.
		/// </summary>
		protected static readonly ContentType CryptogramContentType = new KeyExchange1675ContentType();
    }
}
