namespace QUASADEX.Catalog.Import.Implementation
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Threading.Tasks;
	using Common;
	using QUASADEX.Catalog.Import.Data;
	using QUASADEX.Commands.Catalog;
	using QUASADEX.Commands.Content.Specifiers;
	using QUASADEX.Commands.Publication;
	using QUASADEX.Commands.Publication.Elements;
	using QUASADEX.ContentTypes.Applications;
	using QUASADEX.ContentTypes.Text;
	using QUASADEX.Extensions;
	using QUASADEX.Interfaces;
	using QUASADEX.Interfaces.Converter;
	using QUASADEX.Publication;
	using QUASADEX.Serialization;

	/**
	 * ImportAgent implementation for general publication encoding tasks
	 */
	internal abstract class CatalogImportAgent050Encoding : CatalogImportAgent041Keywords
	{
		/**
		 * Cache for HTML previewed ICatalogImportPublications
		 */
		private readonly Dictionary<ICatalogImportPublication, ICatalogImportPublication> _encodingcache;

		/**
		 * ICatalogImportPublic objects to be encoded.
		 */
		private readonly Queue<ICatalogImportPublication> _encodingqueue;

		/**
		 * Encoding tasks in-flight.
		 */
		private readonly HashSet<ICatalogImportPublication> _encodingtasks;

		/**
		 * Encoding tasks requested.
		 */
		private readonly HashSet<ICatalogImportPublication> _encodingrequested;

		/**
		 * C-tor
		 */
		public CatalogImportAgent050Encoding()
		{
			_encodingcache = new Dictionary<ICatalogImportPublication, ICatalogImportPublication>();
			_encodingqueue = new Queue<ICatalogImportPublication>();
			_encodingtasks = new HashSet<ICatalogImportPublication>();
			_encodingrequested = new HashSet<ICatalogImportPublication>();
			AddHandler<EncodingCompletedEvent>(ProcessEncodingCompleted);
		}

		/**
		 * Hook encoding start for cataloging agent
		 */
		protected override void OnStateChanged(StateBase sold, StateBase snew)
		{
			 /* note: write is not hooked here, harvest or references code need to call us */
			
			base.OnStateChanged(sold, snew);
			if(snew is Encoding)
				StartEncoding();
		}

		/**
		 * Handle encoding task completion event
		 */
		private void ProcessEncodingCompleted(EncodingCompletedEvent e)
		{
			/* note: encoding is async, when encoding completes we look for */
			/* next tasks and schedule completed task for writing.          */
			/* note: if queued event is not in-flight means we are shutting */
			/*       down and this must be ignored.                         */
			if(_encodingtasks.Remove(e.Argument))
			{
				EncodingProgress.WorkCompleted(1.0, true, this);
				StartEncoding();
				// A failed encoding still counts as completed work but yields no result, so
				// nothing is written for it.
				if(e.Result != null)
					ScheduleWrite(e.Result);
			}
			else ReportUnhandledEvent(e);
		}

		protected override void StartEncoding()
		{
			ValidateEventProcessing(true);
			if(State is Encoding)
			{
				// At most one encoding task runs at a time; further items wait in the queue until
				// a completion event restarts this loop.
				while((_encodingqueue.Any() && (_encodingtasks.Count < 1)))
					ScheduleEncodingTask(_encodingqueue.Dequeue());
				// Encoding is finished only when the queue and the in-flight set are both empty;
				// Continue is then queued once for this pass.
				if(!_encodingqueue.Any() && !_encodingtasks.Any())
				{
					EncodingProgress.TaskTerminated(this);
					QueueEvent(new ContinueEvent());
				}
			}
		}

		/**
		 * Add new ICatalogImportPublication to be encoded. 
		 * Publication must be of CatalogPublication type
		 */
		private void ScheduleEncodingTask(ICatalogImportPublication p)
		{
			// Add returns false if the same publication is already in flight, so it is never
			// encoded by two tasks at once.
			if(_encodingtasks.Add(p))
				new Task(() => EncodeWork(p)).Start();
		}

		/**
		 * Scheduled encode task
		 */
		private void EncodeWork(ICatalogImportPublication p)
		{
			Exception xe = null;
			ICatalogImportPublication r = null;
			try
			{
				r = EncodePublication(p);
			}
			catch(Exception e)
			{
				Warning("W3413-01: catalog import encoding error [" + e.GetType().Name + "]:", e);
				xe = e;
			}
			// Results always go back through the event queue, even after an exception, so the
			// state kept by the event handler is only changed there.
			QueueEvent(new EncodingCompletedEvent(p, r, xe));
		}

		/**
		 * Generic/default publication encode implementation, converts entry into resource publication and submits to context.
		 */
		protected override ICatalogImportPublication EncodePublication(ICatalogImportPublication argument)
		{
			ValidateEventProcessing(false);
			ICatalogImportPublication xr;
			// Already encoded content passes through unchanged; only HTML is converted, and any
			// other content type is rejected.
			if(argument.ContentType is EncodedPublicationContentType)
				xr = argument;
			else if(argument.ContentType is HtmlContentType)
				xr = argument.GetEncodedPublication(EncodeHtmlPublication);
			else throw new ArgumentException("E2224-10: cannot encode publication content-type [" + argument.ContentType + "].");
			return xr;
		}

		/**
		 * Encode native HTML publication into resource publication and submit as content/resource
		 * for parent to store when complete.
		 * 
		 * Note: if the argument-publication exists in cache then that publication is
		 *       returned, otherwise new publication is created and stored to cache before
		 *       returning to caller.
		 */
		protected sealed override ICatalogImportPublication EncodeHtmlPublication(ICatalogImportPublication argument)
		{
			ICatalogImportPublication xp;
			lock(_encodingcache)
				_encodingcache.TryGetValue(argument, out xp);
			if(xp == null)
			{
				// Creation runs outside the lock because it is slow, so two threads may both
				// create a publication for the same argument; the second lock keeps the first one
				// stored.
				xp = CreatePublication(argument);
				lock(_encodingcache)
				{
					/* it could have been added while we were not holding lock */
					if(!_encodingcache.TryGetValue(argument, out ICatalogImportPublication xa))
						_encodingcache.Add(argument, xp);
					else xp = xa;
				}
			}
			return xp;
		}

		/**
		 * Convert html publication content to iframe fetching
		 */
		private void ConvertHtmlContent(PublicationDescriptor pd, ICatalogImportPublication argument)
		{
			PublicationHtmlImportParameters xium = new PublicationHtmlImportParameters(argument, Provider.Location);
			if(LogoResource != null)
			{
				xium.AddRenderingParameter(new PublicationHtmlInjection {
					FragmentSelector = "header-before", 
					HtmlContent = "<img class=" + "PublicationHeaderLogo".CQuote() + " xmlns=" + "http://www.w3.org/1999/xhtml".CQuote() + " src=" + LogoResource.CQuote() + " />"
				});
			}
			IPublicationHtmlConverter xic = CreatePublicationHtmlConverter();
			xic = xic.WithParameters(xium);
			string cr = xic.ConvertToIFrameContent(EC, xium, argument.Content);
			// Only the first publication found for each dynamic reference is queued as a resource
			// inclusion.
			foreach(string xr in xic.DynamicReferences)
				foreach(ICatalogImportPublication xp in LookupPublications(xr))
				{
					QueueEvent(new ImportPublicationEvent(null, new CatalogResourceInclusion(xium.PublicationIdentifier, xp)));
					break;
				}
			TextContentSpecifier cs = new TextContentSpecifier();
			cs.Text = cr;
			cs.ContentType = new HtmlContentType();
			DescriptionElement de = new DescriptionElement();
			de.Content = cs;
			pd.Items.Add(de);
			if(ShowPublicationHTML)
				Log.CreateDebug().WithHeader("M2222-03: HTML publication embedded " + argument.Identifier.Quote() + " content:").WithData(cr).Submit();
		}

		/**
		 * Submit updated publication elements with resource-bindings starting from
		 * HTML parent
		 */
		protected override void OnPopulatePublication(ICatalogImportPublication argument, PublicationDescriptor pd)
		{
			base.OnPopulatePublication(argument, pd);
			PopulatePublicationBindings(pd);
		}

		/**
		 * Create generic encoded publication from HTML publication
		 */
		private ICatalogImportPublication CreatePublication(ICatalogImportPublication argument)
		{
			ICatalogImportPublication xr;
			PublicationDescriptor pd = new PublicationDescriptor();
			pd.Items.AddRange(argument.Items);
			OnPopulatePublication(argument, pd);
			ConvertHtmlContent(pd, argument);
			EC.Target.ExecuteExtract(out IPublicationRecord pr, new PublicationCreateCommand().WithElements(pd.Items));
			if(ShowPublication)
				Log.CreateDebug().WithHeader("M2551-06: publication [" + argument + "] created:").WithData(pr.Items.ToSeparatorList("\n")).WithData(pr.Items.OfType<KeywordCollection>().FirstOrDefault()?.ToDebugString()).WithData(ObjectFactory.CreateInstance<IDebugJsonSerializer>().Serialize(pr.GetPublicationDescriptor())).Submit();
			xr = new CatalogEncodedPublication(argument, pr, EncodePublication);
			return xr;
		}

		/**
		 * Schedule ICatalogImportPublic argument-publication
		 * for encoding, and harvesting.
		 */
		protected override void ScheduleEncode(ICatalogImportPublication p)
		{
			/* note: we use recorder for total, because producer */
			/* tasks may be added while flushing pipeline        */
			if(_encodingrequested.Add(p))
			{
				EncodingProgress.SetTotalWork(1.0, true, this);
				_encodingqueue.Enqueue(p);
				StartEncoding();
			}
		}

		/**
		 * Add publication content element binding
		 */
		private void PopulatePublicationBindings(PublicationDescriptor pd)
		{
			PublicationCatalogElement be = new PublicationCatalogElement();
			be.URLs.Add(Destination.URI);
			pd.Items.Add(be);
		}

		/**
		 * Helper method to encode PublicationDescriptor
		 */
		protected MemoryStream EncodePublication(PublicationDescriptor descriptor)
		{
			QUASADEXWriter writer = new QUASADEXWriter();
			writer.Canonical = true;
			EC.Target.CreateSerializer().Serialize(descriptor, writer);
			return writer.GetOutput();
		}
	}
}
