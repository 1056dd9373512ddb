using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using CommonIO = System.IO;
using Common;
using QUASADEX.Attributes;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;
using QUASADEX.Commands.Storage;
using QUASADEX.Serialization;
using QUASADEX.StereoTypes;
using Cube.Exceptions;
using Cube.Interface;
using Cube.Interface.Security;
using Security.Interfaces;
using Security.Streams;

namespace QUASADEX.Catalog.Chain
{
	[SerializationSyntax(SyntaxIdentifier.DefaultBlockHeader)]
	public class DefaultBlockHeader
	{
		//

		[SerializationSyntax(1)]
		public long
			Sequence
		;

		[SerializationSyntax(2)]
		public byte[]
			ContentKey
		;

		[SerializationSyntax(3)]
		public string
			ContentType
		;

		[SerializationSyntax(4)]
		public object
			ContentLocator
		;
	}

	/// <summary>
	/// Walks the chain from the anchor: each block is an attachment on the previous block key,
	/// signed by the actor, whose content is a serialized DefaultBlockHeader.
	/// </summary>
	internal abstract class DefaultChainHandle
		: ChainHandle
	{
		/**
		 * Initial sequence value used when zero blocks have been referenced.
		 */
		private long _lastsequence = -1;

		//

		/**
		 * Current attachment key.
		 */
		private byte[] _current;

		//

		private readonly byte[] _anchor;

		/**
		 * Serializer to be used for all read and write operations. Note that
		 * this implementation relies on serializers that have thread-safe
		 * Serialize/Deserialize methods.
		 */
		private readonly CRSerializer _serializer;

		/**
		 * Collection of all block type definitions supported in the serializer
		 * set. Note that this implementation does not use dynamic type loading
		 * for custom serialization types.
		 */
		private static readonly IEnumerable<Type>
			_headertypeset
		;

		//

		static DefaultChainHandle()
		{
			// Only stream locator types and the block header can be deserialized; a record of any
			// other type fails validation.
			_headertypeset =
				Enumerable
					.Concat(
						new StreamLocatorTypeSet().GetTypes(),
						new Type[]
						{
						typeof(DefaultBlockHeader),
						}
					);
		}

		//

		protected abstract void LoadSecurity();

		//

		public override byte[] Anchor
		{
			get { return _anchor; }
		}

		protected string BlockContentMimeType
		{
			get; private set;
		}

		public override byte[] Current
		{
			get { return _current; }
		}

		public override long NextSequence
		{
			get { return -1; }
		}

		protected IAttachmentSigner Signer
		{
			get; private set;
		}

		//

		public DefaultChainHandle(
			IPrincipalHandle	actor,
			byte[]				anchor
			)
			: base(
					actor
				)
		{
			if (anchor == null)
				throw new ArgumentNullException();

			// The anchor is the first attachment point; _current then advances to each block key
			// read.
			_anchor = _current = anchor;

			// create serializer.
			_serializer = new CRSerializer(_headertypeset);

			//

			Signer = Actor.GetService<IAttachmentSigner>();

			BlockContentMimeType =
				new DefaultChainBlockContentType().GetMimeType();
		}

		//

		protected sealed override void ValidateAnchor()
		{
			// Resetting to 0 makes the first appended block sequence 1.
			_lastsequence = 0;

			try
			{
				LoadSecurity();
				
				QueueEvent(
					new AnchorValidatedEvent(null)
					);
			}
			catch (Exception e)
			{
				QueueEvent(
					new ErrorEvent(e)
					);
			}
		}

		protected override void ExtendChain(ExtendChainEvent e)
		{
			var p = e.Parameters;

			// create block sequence.
			var sequence = _lastsequence + 1;

			// create default block header.
			var header = new DefaultBlockHeader
			{
				Sequence		= sequence,

				ContentKey		= p.ContentKey,

				ContentLocator	= p.Locator,

				ContentType		= p.ContentType,
			};

			// serialize block header into a stream.
			Stream barecontent = new MemoryStream();

			_serializer.SerializeToStream(
				header,
				barecontent
				);

			// Rewound twice: once for hashing, and again so Protect reads from the start.
			barecontent.Position = 0;

			// create plain-text block key from serialized stream.
			var blockkey = SHA256.Create().ComputeHash(
					barecontent
				);

			barecontent.Position = 0;

			// protect block content.
			barecontent = Protect(barecontent);

			// write bare content into storage.
			var protectedblockkey = Put(barecontent);

			// attach protected stream to chain.
			AttachNextBlock(protectedblockkey);

			// queue validation, extend chain if record was lost.
			QueueEvent(
				new ExtendValidateEvent(
						e,
						blockkey
					)
			);
		}

		protected override void ExtendValidate(ExtendValidateEvent e)
		{
			var blockkey = (byte[])e.Block;

			// read the first block now in the list.
			if (ReadNextBlock(useinsert:true) == false)
			{
				throw new ChainExtendingException(
					"E2309-10: chain [" + this + "] block just written was missing."
				);
			}

			// inspect if we are last.
			var p = LastBlock;

			// compare blockkey on disk with one computed.
			if (new ByteArrayComparer().Compare(p.BlockKey, blockkey) == 0)
				QueueEvent(
					new ExtendSuccessEvent()
					);
			else
				QueueEvent(
					new ExtendRetryEvent(e)
					);
		}

		protected sealed override void ValidateChain()
		{
			try
			{
				// load next block until null block..
				while (ReadNextBlock() == true);

				QueueEvent(
					new ChainSynchronizedEvent()
					);
			}
			catch (Exception e)
			{
				QueueEvent(
					new ErrorEvent(e)
					);
			}
		}

		//

		private AttachmentQuery BuildQueryParameters()
		{
			var aqp = new AttachmentQuery();

			aqp.Forward					= true;

			aqp.AcceptSigners			= new[] { Actor.KeyID };

			// Two records at most: the first validly signed one wins, and the second allows one
			// invalid record to be skipped.
			aqp.RecordCountLimit		= 2;

			aqp.WantContent				= false;

			aqp.ContentTypes			= new[] { BlockContentMimeType };

			return aqp;
		}

		private bool ReadNextBlock(bool useinsert = false)
		{
			var more = false;

			try
			{
				var aqp = BuildQueryParameters();

				// only use inserts on extending validation.
				aqp.UseInsert			= useinsert;

				var a = Provider.Query(
								_current,
								aqp
							)
					;

				// Invalid records are skipped, not fatal; if none is valid, reading stops.
				foreach (var r in a)
				{
					byte[] nexteration;
					DefaultBlockHeader nextblock;

					if (TryValidateBlock(r, out nexteration, out nextblock))
					{
						ReadAttachmentBlock(r, nexteration, nextblock);
						more = true;
						break;
					}
				}
			}
			catch (NoMatchException)
			{ }

			return more;
		}

		private void AttachNextBlock(byte[] protectedblockkey)
		{
			var ap = new AttachmentParameters();

			ap.ContentType = BlockContentMimeType;

			ap.ContentKey = protectedblockkey;

			// calculate block predecessor signature:
			// - used by implementation to self-verify extension.
			// - used by other consumers to validate authority.

			ap.Signature = Signer.CalculateSignature(
				SignatureType.DefaultFixedAttachment,
				ap,
				_current
				);

			// attach to block chain.
			Provider.Attach(
					_current,
					ap
				);
		}

		private void ReadAttachmentBlock(
			AttachmentRecord		record,
			byte[]					blockkey,
			DefaultBlockHeader		block
			)
		{
			ValidateEventProcessing(true);

			if (ShowRead == true)
				Log.Debug("[{0,-30}] read block #{1}: {2} ...", this, block.Sequence, blockkey.To7String());

			// Order matters: the previous key is captured before _current advances, so the report
			// holds both ends of the link.
			_lastsequence = block.Sequence;

			var current_blockkey = _current;

			_current = blockkey;

			var rbe = new BlockReport(
							block.Sequence,
							current_blockkey,
							_current,
							block.ContentKey,
							block.ContentLocator,
							block.ContentType,
							record.InsertTime
						)
				;

			ReportBlock(rbe);
		}

		private bool TryValidateBlock(
			AttachmentRecord			record,
			out byte[]					blockkey,
			out DefaultBlockHeader		block
			)
		{
			Stream barecontent = null;

			// Any error during validation is logged and returned as false, so one bad record does
			// not stop the read.
			using (var execcontext = Target.CreateContext())
			{
				var d = new DisposalContext(true);

				try
				{
					ValidateSignature(
							record
						);

					// read bare block content and lock it to memory.
					if (record.Content == null)
					{
						var nextkey = record.ContentKey;

						// Content missing from the query result is fetched through the keyed cache
						// and copied to memory, so the cache stream can be disposed.
						using (var cachecontent = Target.LookupCacheStream(
							this,
							nextkey,
							(u) => Provider.Get(nextkey),
							persist: true
							)
						)
						{
							barecontent = new MemoryStream();

							cachecontent.CopyTo(barecontent);

							barecontent.Position = 0;
						}
					}
					else
					{
						barecontent =
							new MemoryStream(record.Content);
					}

					// Both the raw and the unprotected stream are registered, since UnProtect may
					// return a wrapper or the same stream.
					d.AddDisposal(barecontent);

					// unprotect contents
					barecontent = UnProtect(barecontent);

					d.AddDisposal(barecontent);

					// create calibrated sha stream.
					var barestream = new SHA256DigestReadStream(barecontent);

					d.AddDisposal(barestream);

					// deserialize the block, detecting corruption.
					block =
						(DefaultBlockHeader)
						_serializer.DeserializeFromStream(
							barestream
						);

					// calculate block digest.
					blockkey = barestream.GetDigest();
				}
				catch (Exception e)
				{
					Log.CreateWarning()
						.WithHeader(
							"E2863-09: [" + this + "] attachment record validation error [" + e.GetType().Name + "]:"
						)
						.WithExceptionData(
							e
						)
						.Submit()
						;

					block = null;
					blockkey = null;
				}
				finally
				{
					d.Dispose();
				}
			}

			return block != null;
		}

		private void ValidateSignature(AttachmentRecord record)
		{
			// evaluate signatures associated to next block.
			var s = record.Signatures.Where(
				k => k.Signer == Actor.KeyID
				);

			// test each signature against the current key.
			foreach (var p in s)
			{
				if (Signer.ValidateSignature(
						record,
						_current,
						p,
						signer: Signer
					) == true)
					return;
			}

			// only throw of no match.
			throw new Exception(
				"[" + this + "] attachment is not suitably signed."
				);
		}
	}
}
