/*
 * Resolves a dynamic anchor to the content key of a signed anchor-reference attachment found under
 * a base anchor in a catalog. Execute evaluates the base key, then asks the catalog's provider for
 * up to 16 attachments. It takes the first one with the anchor-reference content type and a valid
 * signature from the actor's attachment signer. On a miss with a node factory, the factory runs
 * once with the base anchor, catalog and actor set as variables, and the query is repeated.
 * Otherwise, or on a second miss, it throws AnchorUnavailableException; progress goes to the
 * journal.
 */
using System;
using System.Resources;
using System.Xml.XPath;
using System.Xml.Schema;
using QUASADEX.Commands.Storage;
using QUASADEX.Commands;
using QUASADEX.Commands.Asset;
using QUASADEX.Interfaces;
using Cube.Interface.Security;
using Cube.Interface;
using QUASADEX.Logging;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Operations;
using QUASADEX.Commands.Diagnostics;
using QUASADEX.Commands.Namespace.Anchors;
using QUASADEX.Commands.Security;
using Cube.Exceptions;
using Security;
using Common;
using QUASADEX.Commands.Catalog;
using QUASADEX.Anchors.Abstract;

namespace QUASADEX.Anchors.Operations
{
	internal class DynamicAnchorOperation : AnchorOperation
	{
		protected static readonly string AnchorReferenceMimeType = 
			new QUASADEX.ContentTypes.Catalog.AnchorReferenceContentType().GetMimeType();

		private readonly Lazy<IAttachmentSigner> _signer;
		private ICubeStorage _catalog;
		/// <summary>
		/// Caches the evaluated base key; IsAcceptableSignature and the error messages read it
		/// directly, so BaseKey must have been read first, as Execute does before querying.
		/// </summary>
		private byte[] _bval;

		protected byte[] BaseKey { get => ValidateBaseKey(); }
		protected ICubeStorage Catalog { get => ValidateCatalog(); }
		protected DynamicAnchor Node { get; private set; }
		protected IProvider Provider { get => Catalog.GetService<IProvider>(); }
		protected IAttachmentSigner Signer { get => _signer.Value; }

		protected override bool ShowWarnings { get => true; }

		public DynamicAnchorOperation(
			IExecutionContext ec,
			OperationJournalWriter journal = null) :
			base(ec, journal)
		{
			_signer = new Lazy<IAttachmentSigner>(GetAttachmentSigner);
		}

		/// <summary>
		/// Must be called before Execute, since the base key, catalog and factory all come from
		/// Node.
		/// </summary>
		public DynamicAnchorOperation WithNode(DynamicAnchor node)
		{
			Node = node; SetActor(node.Identity);

			return this;
		}

		public byte[] Execute()
		{
			byte[] result = null; var verbose = ShowVerbose;
			var message = Log.CreateDebug().WithHeader("M2330-01: dynamic anchor ...");

			CreateJournal(null);

			try
			{
				Journal.Write("BaseAnchor", BaseKey.To7String());
				Journal.Write("Catalog", Catalog.URI);
				Journal.Write("Actor", Actor?.Name);

				// Example: attempt 0 misses and a factory exists, so the factory runs and attempt
				// 1 queries again; a miss on attempt 1, or on attempt 0 without a factory, throws.
				for (var attempt = 0; attempt < 2; ++attempt)
				{
					result = QueryAttachments(attempt);

					if (result != null)
					{
						break;
					}
					else if (attempt == 0 && Node.Factory != null)
					{
						Journal.WriteEmptyElement("InvokeFactory");
						InvokeFactory();
					}
					else
					{
						throw new AnchorUnavailableException(
							"E2322-21: dynamic anchor " + _bval.To7String() + " was not available (" + attempt + ").");
					}
				}

				message = message.WithHeader(
					"M2330-01: anchor {0} resolved {1} dynamically.",
					_bval.To7String(), result.To7String());
			}
			catch (Exception ex)
			{
				// Failures are logged verbosely as errors and rethrown; the finally block closes
				// the journal on both paths.
				verbose = true;
				message = message.WithSeverity(LogSeverity.Error).
					WithHeader("{0}", "E2330-02: dynamic anchor operation failed:\n" + ex.ToSummaryString()).
					WithData(ex.ToSummaryString()).
					WithExceptionData(ex);
				throw;
			}
			finally
			{
				EndJournal(message, verbose);
			}

			return result;
		}

		private byte[] ValidateBaseKey()
		{
			if (_bval == null)
			{
				_bval = new AnchorEvaluateOperation(this.EC).
					WithNode(new AnchorEvaluateCommand
					{
						Anchor = this.Node.BaseAnchor,
						Actor = Actor
					}).Execute();
			}

			return _bval;
		}

		private ICubeStorage ValidateCatalog()
		{
			// Created once and cached; a node without a Catalog falls back to a
			// DefaultStorageLocator.
			return _catalog = _catalog ??
				StorageConverter.ConvertToCubeStorage(this.EC, Node.Catalog ?? new DefaultStorageLocator(),
					Actor);
		}

		private bool ValidateAttachment(AttachmentRecord record)
		{
			return IsAcceptableContentType(record.ContentType) && IsAcceptableSignature(record);
		}

		private byte[] QueryAttachments(int retry)
		{
			byte[] result = null;

			// Each attempt gets its own journal bracket, Try_0 or Try_1.
			using (Journal.CreateBracket("Try_" + retry))
			{
				var query = new AttachmentQuery
				{
					Forward = true,
					RecordCountLimit = 16
				};

				// A NoMatchException counts as no result, and any other exception becomes a
				// warning; both lead to the factory or to the unavailable exception rather than
				// failing here.
				try
				{
					// Only the first acceptable record is used, and records beyond the 16-record
					// limit are never examined.
					foreach (var record in Provider.Query(BaseKey, query))
					{
						if (ValidateAttachment(record))
						{
							Journal.Write("AttachmentFound", record.ContentKey.To7String());
							result = record.ContentKey;
							break;
						}
						else
						{
							Journal.Write("AttachmentIgnored", record.ContentType);
						}
					}
				}
				catch (NoMatchException)
				{
				}
				catch (Exception xx)
				{
					Warning("W2757-15: dynamic anchor QUERY exception [" + xx.GetType().Name + "]:\n" + xx.ToSummaryString());
				}
			}

			return result;
		}

		private bool IsAcceptableSignature(AttachmentRecord record)
		{
			var result = false;

			if (record.Signatures != null)
			{
				foreach (var signature in record.Signatures)
				{
					// Only signatures from the signer's KeyID are checked; the first one that
					// validates against the base key accepts the record.
					if (signature.Signer == this.Signer.KeyID)
					{
						if (this.Signer.ValidateSignature(record, _bval, signature, ActorRequired))
						{
							result = true;
							break;
						}
					}
				}
			}

			return result;
		}

		private bool IsAcceptableContentType(string contenttype)
		{
			// Compares against the anchor-reference MIME type, computed once for all instances,
			// ignoring case.
			return AnchorReferenceMimeType.Equals(contenttype, StringComparison.InvariantCultureIgnoreCase);
		}

		private void InvokeFactory()
		{
			try
			{
				// The default variable, catalog and actor are set before the node's factory
				// command, so the factory sees them when Target executes the sequence.
				var commands = new CommandSequence();

				commands.Commands.Add(new SetCommand
				{
					ID = new VariableIdentifier(),
					Value = new StaticAnchor(BaseKey)
				});
				commands.Commands.Add(new SetCommand
				{
					ID = new VariableIdentifier("catalog"),
					Value = Catalog
				});
				commands.Commands.Add(new SetCommand
				{
					ID = new VariableIdentifier("actor"),
					Value = Actor
				});
				commands.Commands.Add(Node.Factory);

				Target.Execute(commands);
			}
			catch (Exception xx)
			{
				// Any factory failure is wrapped, so Execute ends with an unavailable anchor and
				// does not make a second query.
				throw new AnchorUnavailableException("E2322-23: dynamic anchor factory failed.", xx);
			}
		}

		private IAttachmentSigner GetAttachmentSigner()
		{
			return ActorRequired.GetService<IAttachmentSigner>();
		}
	}
}
