/*
 * Runs one catalog import by queuing events that the CatalogImportAgent0Z0 base and an
 * ImportWorker process. It counts imported and ignored files and attachment outcomes along the
 * way, then logs a summary. The expected order is: construct the agent, optionally call
 * SetPublicationIndex and SelectAction, call Import for the sources, then call Conclude once. The
 * counters are shared state, raised by the ProcessImport overrides and by ReportActionResult, and
 * read only by Conclude after the queue and the worker have finished.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Common;
using Cube;
using Cube.Interface;
using Cube.Interface.Security;
using Security;

using QUASADEX.Catalog.Import;
using QUASADEX.Catalog.Import.Handlers;
using QUASADEX.Catalog.Import.Implementation;
using QUASADEX.Catalog.Operations;
using QUASADEX.Commands.Content;
using static QUASADEX.Converter.CommonConverters;
using QUASADEX.Exceptions;
using QUASADEX.Extensions;
using QUASADEX.Interfaces;

namespace QUASADEX.Catalog
{
	/// <summary>
	/// Defines a component for performing the import operation
	/// with a catalog.
	/// </summary>
	/// <remarks>
	/// This class is an internal class.
	/// </remarks>
	internal class CatalogImportAgent : CatalogImportAgent0Z0
	{
		/// <summary>
		/// Execution context supplied at construction; EC returns it directly and Target reads from
		/// it.
		/// </summary>
		private readonly IExecutionContext _ec;
		/// <summary>
		/// Built once in the constructor and handed to the base through Filter, so the accepted
		/// file patterns cannot change after construction.
		/// </summary>
		private readonly Regex _filter;
		private readonly ICubeStorage _destination;
		private readonly IProvider _provider;
		private readonly IAttachmentSigner _signer;
		/// <summary>
		/// Uses ByteArrayComparer for equality, because the default equality of byte[] compares
		/// references, so two arrays holding the same bytes would count as different entries.
		/// </summary>
		private readonly HashSet<Byte[]> _importedcontent;
		private readonly ImportWorker _worker;
		/// <summary>
		/// Raised once per ImportContentEvent in ProcessImportContent and reported by Conclude.
		/// </summary>
		private Int32 _filesimported;
		private Int32 _filesignored;
		/// <summary>
		/// Raised once per AttachmentUpdater result that is not an Exception; _attachmentsupdated
		/// counts only the results whose WasUpdated is true.
		/// </summary>
		private Int32 _attachmentcount;
		private Int32 _attachmentsupdated;
		/// <summary>
		/// Stays null until SetPublicationIndex receives a string.
		/// </summary>
		private String _pubindex;
		protected override IExecutionContext EC
		{
			get { return (_ec); }
		}
		public override IExecutionTarget Target
		{
			get { return (_ec.Target); }
		}
		public int FileCount { get; private set; }
		public override String PublicationIndex
		{
			get { return (_pubindex); }
		}
		public String Prefix { get; set; }
		public override String LogoResource { get; set; }
		public override IAttachmentSigner Signer
		{
			get { return (_signer); }
		}
		public override ICubeStorage Destination
		{
			get { return (_destination); }
		}
		public override IProvider Provider
		{
			get { return (_provider); }
		}
		protected override Regex Filter
		{
			get { return (_filter); }
		}
		/// <summary>
		/// The agent itself serves as the import context the base class works with.
		/// </summary>
		protected override ICatalogImportContext ImportContext
		{
			get { return (this); }
		}
		protected override ImportWorker Worker
		{
			get { return (_worker); }
		}

		/// <summary>
		/// An instance of the CatalogImportAgent class.
		/// </summary>
		/// <param name="ec">An IExecutionContext.</param>
		/// <param name="destination">An ICubeStorage that holds a storage element.</param>
		/// <param name="signer">An ISecurityPrincipal that holds a signer.</param>
		public CatalogImportAgent(
			IExecutionContext ec,
			ICubeStorage destination,
			ISecurityPrincipal signer)
		{
			_ec = ec;
			_destination = destination;
			// Resolved once from the destination, so a null destination throws here rather than
			// later.
			_provider = _destination.GetService<IProvider>();
			// The worker is given this agent, and Conclude waits on it after the conclude event.
			_worker = new ImportWorker(this);

			// The signer is optional; when it is null, _signer stays null and Signer returns null.
			if (signer != null)
			{
				_signer = CubeConverter.ConvertToAttachmentSigner(ec, signer);
			}
			// Accepts names ending in .html, .xml, .png, .jpeg, .jpg or .svg.
			_filter = WildcardFactory.BuildWildcardsFromList(
				"*.html;*.xml;*.png;*.jpeg;*.jpg;*.svg");
			_importedcontent = new HashSet<Byte[]>(
				new ByteArrayComparer());
			this.FileCount = 0;
			this.Prefix = "test:";
		}
		public override String ToString()
		{
			return (String.Format("{0}", this.GetType().Name));
		}
		private void Trace(String format, params object[] args)
		{
			// The caller's format is passed as an argument of the outer String.Format, so its
			// placeholders survive and Log.Debug fills them from args. For example, Trace("x={0}",
			// 5) logs "[CatalogImportAgent] x=5".
			Log.Debug(String.Format("[{0}] {1}", this, format), args);
		}
		public void SetPublicationIndex(object argument)
		{
			if (argument is String)
			{
				// The index is not the raw string but the Base32 form of the SHA-256 hash of the
				// prefixed string. For example, "docs" hashes "quasadex:publication:index:docs",
				// so the result always has the same length.
				_pubindex = ("quasadex:publication:index:" + argument.ToString()).
					ToSHA256().ToBase32();
			}
			else
			{
				// Null is ignored and keeps any earlier index; any other non-string type throws
				// ControllerArgumentException.
				if (argument == null)
				{
					return;
				}

				throw (new ControllerArgumentException(
					this, "expected a string.", 148));
			}
		}
		public void SelectAction(
			CatalogImportAction action,
			object parameters)
		{
			// Blocks through WaitAndValidate until the selection is handled, whereas Import only
			// queues its events and returns.
			QueueEvent(new SelectActionEvent(
				action, parameters)).WaitAndValidate();
		}
		public void Import(
			IEnumerable<INamespaceHandle> sources)
		{
			foreach (var n in sources)
			{
				// Each source becomes an InputNodeEvent whose second argument is 1 for a file and
				// 0 otherwise.
				this.QueueEvent(new InputNodeEvent(n.GetNode(),
					(n.IsFile ? 1 : 0)));
			}
		}
		public void Conclude()
		{
			ValidateEventProcessing(false);
			// Waits for the ConcludeEvent first and then for the worker, so every counter is final
			// before the summary is logged.
			this.QueueEvent(new ConcludeEvent()).Wait();
			_worker.WaitComplete();

			Log.CreateInformation().
				WithEventCode(this, "Import").
				WithHeader("M2277-11: catalog import completed ({0}, ignored {1}) file(s) with ({2}, updated {3}) attachment(s).",
					_filesimported, _filesignored,
					_attachmentcount, this.AttachmentUpdateCount)
				.Submit();
		}
		public override object GetService(Type type)
		{
			// Returns the agent when the requested type is the agent's type or a base of it (for
			// example typeof(object)), then tries Target; any other type gives null.
			if (type.IsAssignableFrom(this.GetType()))
			{
				return (this);
			}
			else if (type.IsAssignableFrom(this.Target.GetType()))
			{
				return (this.Target);
			}

			return (null);
		}
		public override IEnumerable<Object> QueryContentTypeHandlers(Object argument)
		{
			ContentTypeQueryCommand cmd;

			if (argument is ContentTypeDescriptor)
			{
				cmd = new ContentTypeQueryCommand(argument as ContentTypeDescriptor);
			}
			else
			{
				// Any argument that is not a ContentTypeDescriptor, null included, throws a
				// conversion exception instead of being queried.
				throw (new ControllerConversionException(this, argument,
					typeof(ContentTypeDescriptor), 222));
			}
			return (this.Target.ExecuteExtract<object[]>(cmd));
		}
		public override void ReportActionResult(
			Object action, Object result)
		{
			// A failed action is logged as a warning and not counted; results for other action
			// types are ignored.
			if (result is Exception)
			{
				Log.Warning(
					"[{0}] action [{1}] error:\n{2}",
					this, action, (result as Exception).ToSummaryString());
			}
			else if (action is AttachmentUpdater)
			{
				_attachmentcount++;

				if ((action as AttachmentUpdater).WasUpdated == true)
				{
					_attachmentsupdated++;
				}
			}
		}
		protected override void ProcessImportIgnored(CatalogImportAgent000Abstract.InputIgnoredEvent e)
		{
			// Counted before the base runs, so the file is counted even if base processing throws.
			_filesignored++;
			base.ProcessImportIgnored(e);
		}
		protected override void ProcessImportContent(CatalogImportAgent000Abstract.ImportContentEvent e)
		{
			_filesimported++;
			base.ProcessImportContent(e);
		}
	}
}
