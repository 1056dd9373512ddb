/*
 * Grants a recipient access by storing a serialized container of cryptograms in a cube and
 * attaching it to an anchor with a signed attachment. Callers set the anchor, the catalog, the
 * cryptograms and optionally a recipient before calling Grant. Grant then runs its steps in a
 * fixed order: it checks the anchor, opens the storage provider, serializes the container into
 * memory, prepares access control, stores the content to get its key, and finally signs and
 * attaches the attachment. Later steps read fields that earlier ones fill, so the order of the
 * steps cannot change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using QUASADEX.Commands.Security;
using QUASADEX.ContentTypes.Security;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Interfaces.Operations;
using QUASADEX.Security.Abstract;
using QUASADEX.Serialization;

using Common;

using Cube;
using Cube.Interface;
using Cube.Interface.Security;
using QUASADEX.Operations;

namespace QUASADEX.Security.Operations
{
	internal class KeyExchangeOperation : KeyStoreOperation, IKeyExchangeOperation
	{
		private readonly List<object>	_cryptograms;
		private IPrincipalHandle			_recipient;
		/// <summary>
		/// Null unless WithCatalog received an argument, and passed to OpenCube as it is.
		/// </summary>
		private ICubeStorage			_storage;
		private MemoryStream			_content;
		private AccessControl			_acl;
		private IProvider				_provider;
		private byte[]					_contentkey;
		private byte[]					_anchor;

		public override bool	UseDefaultIdentity => true;

		public KeyExchangeOperation(IExecutionContext ec, OperationJournalWriter journal = null) : base(ec, journal)
		{
			_cryptograms	= new List<object>();
		}

		public IKeyExchangeOperation WithAnchor(object argument)
		{
			// Only the first anchor produced by the conversion is kept.
			_anchor	= AnchorConverter.ConvertToAnchorBytes(EC, argument).First();
			return this;
		}

		public IKeyExchangeOperation WithActor(object argument)
		{
			SetActor(argument);
			return this;
		}

		public IKeyExchangeOperation WithRecipient(object argument)
		{
			_recipient	= SecurityConverter.ConvertToPrincipalHandle(EC, argument, false);
			return this;
		}

		public IKeyExchangeOperation WithRecipients(IEnumerable<object> arguments)
		{
			throw new NotImplementedException("R2322-24: TODO: multiple recipients?!");
		}

		public IKeyExchangeOperation WithCatalog(object argument)
		{
			if(argument != null)
			{
				// A null argument leaves any storage set earlier in place.
				_storage	= StorageConverter.ConvertToCubeStorage(EC, argument, null);
			}
			return this;
		}

		public IKeyExchangeOperation WithCryptograms(IEnumerable<object> arguments)
		{
			_cryptograms.AddRange(arguments);
			return this;
		}

		/// <summary>
		/// <para>Grants access about an asset to a recipient by sending a key-exchange anchor to a recipient.</para> 
		/// </summary>
		public void Grant()
		{
			ILogMessageTemplate	log		= Common.Log.CreateDebug();
			bool				verbose	= true;

			CreateJournal(null);

			try
			{
				ValidateAnchor();
				ValidateStorage();
				BuildKeyExchangeContainer();
				PopulateAccessControl();
				WriteContent();
				WriteAttachment();

				log	= log.WithHeader("key exchange successful.");
			}
			catch(Exception x)
			{
				log	= log.WithHeader("key exchange error:\n{0}", x.ToSummaryString());
				throw;
			}
			finally
			{
				EndJournal(log, verbose);
			}
		}

		private void ValidateAnchor()
		{
			// Grant fails here, before storage is opened, when no anchor was set.
			_anchor					= _anchor ?? throw new ControllerArgumentException(this, "requires anchor parameter.", 139);
		}

		private void ValidateStorage()
		{
			_provider				= Target.OpenCube(_storage, ActorRequired).GetService<IProvider>();
		}

		private void PopulateAccessControl()
		{
			// Without a recipient no access list is attached, and the attachment is indexed by the
			// actor's key.
			if(_recipient != null)
			{
				_acl				= new AccessControl();
				_acl.Readers		= new[] { _recipient.QualifiedName };
			}
		}

		private void BuildKeyExchangeContainer()
		{
			KeyExchangeContainer container	= new KeyExchangeContainer();

			container.Items	= _cryptograms.ToArray();

			_content		= new MemoryStream();
			
			CreateSerializer().SerializeToStream(container, _content);

			// Rewound so that Put reads the serialized bytes from the start.
			_content.Position	= 0;
		}

		private static CRSerializer CreateSerializer()
		{
			return new CRSerializer(new KeyExchangeTypeSet().GetTypes());
		}

		private void WriteContent()
		{
			_contentkey		= _provider.Put(_content);
			// Rewound again after Put so the buffer reads from its start if it is used again.
			_content.Position	= 0;
		}

		private void WriteAttachment()
		{
			IAttachmentSigner				signer	= ActorRequired.GetService<IAttachmentSigner>();
			AttachmentParameters	parameters	= new AttachmentParameters();

			parameters.ContentType	= new KeyExchange1675ContentType().GetMimeType();
			parameters.ContentKey	= _contentkey;
			parameters.Access		= _acl;
			// The recipient's key ID indexes the attachment when a recipient was set; otherwise
			// the actor's key ID is used.
			parameters.Index		= _recipient?.KeyID ?? ActorRequired.KeyID;
			// The signature is computed from the parameters and the anchor, so ContentType,
			// ContentKey, Access and Index are assigned before this call.
			parameters.Signature	= signer.CalculateSignature(SignatureType.DefaultFixedAttachment, parameters, _anchor);

			_provider.Attach(_anchor, parameters);

			Journal.Write("ContentKey", parameters.ContentKey.To20String());
			Journal.Write("Index", parameters.Index);
		}
	}
}
